/*
 * Clears a market between demand blocks and supply blocks, each given as parallel arrays of
 * amount, distribution type, priority price and standard deviation. GetMarketPrice searches for
 * the price where DemandAtPrice meets SupplyAtPrice. It tries the fixed-price points from
 * NextPriceGuess before bisecting, and reports what fraction of a block sitting exactly at that
 * price is filled. AllocateMarket and AllocateByPriority turn that price into per-block
 * allocations in caller arrays, and BalanceToWhole rounds them when the integer flags are set. The
 * amount and priority type arrays are mutated during the search.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VentityRuntimeFunctions
{
    public static class MarketAllocation
    {
        /// <summary>
        /// Kept as integers in the priority type arrays. Normal spreads an amount over a curve
        /// around the priority. FixedPrice makes the whole amount a step at the priority price.
        /// FixedAmount, on the supply side, counts the amount at every price.
        /// </summary>
        public enum DistributionTypes
        {
            Normal,
            FixedPrice,
            FixedAmount
        }

        /// <summary>
        /// Returns NaN with both factors 0 when either side is empty or has no positive amount;
        /// otherwise returns the last price tried. A factor in 0..1 gives the share of the fixed
        /// block at exactly that price that is filled. Both factors are 0 when the search ends
        /// without a balance or a split.
        /// </summary>
        public static double GetMarketPrice(double[] demandAmount, Boolean demandIsInteger, Int32[] demandPriorityType, double[] demandPriority, double[] demandstandardDeviation, double[] supplyAmount, Boolean supplyIsInteger, Int32[] supplyPriorityType, double[] supplyPriority, double[] supplystandardDeviation, out double demandfactor, out double supplyfactor)
        {
            int demandLen = demandAmount.Length;
            int supplyLen = supplyAmount.Length;
            double demandamountavailable = 0;
            double supplyamountavailable = 0;

            double maxDemandPrice = 0;
            double maxSupplyPrice = 0;
            double minDemandPrice = 0;
            double minSupplyPrice = 0;

            SortedDictionary<double, double> demandSortedDictionary = new SortedDictionary<double, double>();
            SortedDictionary<double, double> supplySortedDictionary = new SortedDictionary<double, double>();

            demandfactor = 0;
            supplyfactor = 0;

            if (supplyLen == 0 || demandLen == 0)
            {
                return double.NaN;
            }

            // One flag serves both checks: it stays true if no demand amount is positive, or if
            // some demand is positive but no supply amount is.
            bool supplyalldemandzero = true;
            for (int demandit = 0; demandit < demandLen; demandit++)
            {
                if (demandAmount[demandit] > 0)
                {
                    supplyalldemandzero = false;
                    break;
                }
            }

            if (!supplyalldemandzero)
            {
                supplyalldemandzero = true;
                for (int supplyit = 0; supplyit < supplyLen; supplyit++)
                {
                    if (supplyAmount[supplyit] > 0)
                    {
                        supplyalldemandzero = false;
                        break;
                    }
                }
            }

            if (supplyalldemandzero)
            {
                return double.NaN;
            }

            for (int demandit = 0; demandit < demandLen; demandit++)
            {
                // demand is integer so it only wants whole units
                if (demandIsInteger)
                {
                    // Truncation is written back into the caller's array, so the later allocation
                    // also sees whole amounts.
                    demandAmount[demandit] = Math.Truncate(demandAmount[demandit]);
                }

                // Zero or negative deviation makes the block a step at its priority price. Its
                // amount is summed into the dictionary under that price, so equal priorities act
                // as one block: 5 at price 10 and 3 at price 10 give key 10 -> 8.
                if (demandstandardDeviation[demandit]<=0)
                {
                    demandPriorityType[demandit] = (int)DistributionTypes.FixedPrice;  // if deviation is 0, it becomes a fixed point

                    double existingvalue = 0.0;
                    if (demandSortedDictionary.TryGetValue(demandPriority[demandit], out existingvalue))
                    {
                        demandSortedDictionary[demandPriority[demandit]] = existingvalue + demandAmount[demandit];
                    }
                    else
                    {
                        demandSortedDictionary.Add(demandPriority[demandit], demandAmount[demandit]);
                    }
                }

                demandamountavailable += demandAmount[demandit];

                double demandposstd = demandPriority[demandit] + (5 * demandstandardDeviation[demandit]); // using  5x standard deviation to encapsulate 99.99999% of possibilities
                double demandnegstd = demandPriority[demandit] - (5 * demandstandardDeviation[demandit]);
                if (demandposstd > maxDemandPrice)
                {
                    maxDemandPrice = demandposstd;
                }

                // The lowest demand lower bound is kept in minSupplyPrice, and the lowest supply
                // lower bound in minDemandPrice. Both start at 0, and only their smaller value is
                // used, as the search floor.
                if (minSupplyPrice > demandnegstd)
                {
                    minSupplyPrice = demandnegstd;
                }
            }

            for (int supplyit = 0; supplyit < supplyLen; supplyit++)
            {
                // supply is integer so it only offers whole units
                if (supplyIsInteger)
                {
                    supplyAmount[supplyit] = Math.Truncate(supplyAmount[supplyit]);
                }

                if (supplystandardDeviation[supplyit] <= 0)
                {
                    // A FixedAmount supply block keeps its type, so SupplyAtPrice counts it at
                    // every price. It is still added to the dictionary at its priority.
                    if (supplyPriorityType[supplyit] < ((int)DistributionTypes.FixedAmount))
                    {
                        supplyPriorityType[supplyit] = (int)DistributionTypes.FixedPrice;  // if deviation is 0, it becomes a fixed point
                    }
                    
                    double existingvalue = 0.0;
                    if (supplySortedDictionary.TryGetValue(supplyPriority[supplyit], out existingvalue))
                    {
                        supplySortedDictionary[supplyPriority[supplyit]] = existingvalue + supplyAmount[supplyit];
                    }
                    else
                    {
                        supplySortedDictionary.Add(supplyPriority[supplyit], supplyAmount[supplyit]);
                    }
                }

                supplyamountavailable += supplyAmount[supplyit];

                double supplyposstd = supplyPriority[supplyit] + (5 * supplystandardDeviation[supplyit]);
                double supplynegstd = supplyPriority[supplyit] - (5 * supplystandardDeviation[supplyit]);
                if (supplyposstd > maxSupplyPrice)
                {
                    maxSupplyPrice = supplyposstd;
                }

                if (supplynegstd < minDemandPrice)
                {
                    minDemandPrice = supplynegstd;
                }
            }

            // The search starts at the lower of the two upper bounds, with the higher one as
            // ceiling. Example: demand reaching 50 and supply reaching 80 start at 50 with ceiling
            // 80.
            double minPriceGuess = Math.Min(maxDemandPrice, maxSupplyPrice);
            double supplyatpricemin = 0;

            double maxPriceGuess = Math.Max(maxDemandPrice, maxSupplyPrice);
            double priceatdemand = Math.Min(minDemandPrice, minSupplyPrice);

            // Balance is accepted when the two sides differ by less than a millionth of total
            // supply, e.g. 0.001 for 1000 units.
            double tolerance = (supplyamountavailable * 0.000001);

            double demandq = 0;

            // Lets the loop stop when NextPriceGuess no longer moves; at most 99 guesses are
            // tried.
            double lastPriceGuess = double.MaxValue;

            // starting point:Math.Min(MaxDemandValue, MaxSupplyValue)
            for (int tryit = 1; tryit < 100; tryit++)
            {
                // The fixed amounts priced exactly at the guess, or 0; only these blocks can be
                // partly filled.
                if (!demandSortedDictionary.TryGetValue(minPriceGuess, out demandq))
                {
                    demandq = 0;
                }

                if (!supplySortedDictionary.TryGetValue(minPriceGuess, out supplyatpricemin))
                {
                    supplyatpricemin = 0;
                }

                demandfactor = 0.0;
                supplyfactor = 0.0;

                // A guess equal to a fixed priority counts that block in full on its side, since
                // demand holds up to its priority and supply from it upward.
                double demandatprice = DemandAtPrice(minPriceGuess, demandAmount, demandPriorityType, demandPriority, demandstandardDeviation);
                double supplyatprice = SupplyAtPrice(minPriceGuess, supplyAmount, supplyPriorityType, supplyPriority, supplystandardDeviation);

                double difference = demandatprice - supplyatprice;

                if (difference > 0)  // demand > supply
                {
                    // Excess demand smaller than the block at this price is met by filling only
                    // part of that block. Example: demandq 10 and difference 4 give demandfactor
                    // (10 - 4) / 10 = 0.6, with supply filled in full.
                    if (difference < demandq && demandq > 0)  // if demand is close enough to a priority point  in the dictionary
                    {
                        demandfactor = (demandq - difference) / demandq;
                        supplyfactor = 1;

                        break;
                    }
                    if (minPriceGuess >= maxPriceGuess)  // check low point
                    {
                        break;
                    }

                    priceatdemand = minPriceGuess;
                }
                else if (difference < 0)  // supply > demand
                {
                    // Excess supply smaller than the supply block at this price partly fills that
                    // block. Example: block 10 and difference -3 give supplyfactor (10 - 3) / 10 =
                    // 0.7.
                    if (-difference < supplyatpricemin)
                    {
                        supplyfactor = (supplyatpricemin + difference) / supplyatpricemin;
                        demandfactor = 1;

                        break;
                    }
                    maxPriceGuess = minPriceGuess;
                }

                // Also reached when difference is exactly 0, since neither branch above runs then.
                if (Math.Abs(difference) < tolerance)
                {
                    // Demand and supply balance at this price, so the blocks sitting exactly at
                    // it are filled in full.
                    demandfactor = 1;
                    supplyfactor = 1;
                    break;
                }

                // difference < 0     replace max with mid
                // difference > 0  // replace minimum with middle

                minPriceGuess = NextPriceGuess(demandSortedDictionary, supplySortedDictionary, priceatdemand, maxPriceGuess, minPriceGuess);

                // A repeated guess ends the search and is returned as the price.
                if (minPriceGuess == lastPriceGuess)
                {
                    break;
                }

                lastPriceGuess = minPriceGuess;
            }

            return minPriceGuess;
        }

        /// <summary>
        /// Fixed priorities come first because supply and demand jump at those prices, and a
        /// midpoint would rarely land on one. Returns the lowest demand key strictly inside
        /// (minPrice, maxPrice). Otherwise, when there are at least two supply keys, it returns the
        /// lowest such supply key, else the midpoint. Example: floor 0, ceiling 80 and demand keys
        /// {20, 90} give 20; with no key inside, 40.
        /// </summary>
        private static double NextPriceGuess(SortedDictionary<double, double> demandSortedDictionary, SortedDictionary<double, double> supplySortedDictionary, double minPrice, double maxPrice, double currentGuess)
        {
            if (demandSortedDictionary.Count> 0)
            {
                foreach (double demandkey in demandSortedDictionary.Keys)
                {
                    if (demandkey > minPrice && demandkey < maxPrice)
                    {
                        return demandkey;
                    }
                }
            }

            if (supplySortedDictionary.Count > 1)
            {
                foreach (double supplykey in supplySortedDictionary.Keys)
                {
                    if (supplykey > minPrice && supplykey < maxPrice)
                    {
                        return supplykey;
                    }
                }
            }
            

           return (maxPrice + minPrice) * 0.5;
        }

        /// <summary>
        /// Runs the requests as the demand side against one FixedAmount supply block of
        /// totalAvailable, so supply is the same at every price. The price found is where the
        /// requests fall to what is available. Each share goes to allocationAmount; with a NaN
        /// price every share is 0.
        /// </summary>
        public static double AllocateByPriority(double totalAvailable, double[] requestedAmount, Int32[] priorityType, double[] priorityValue, double[] standardDeviation, double[] allocationAmount, Boolean demandisinteger = false)
        {
            int len = requestedAmount.Length;
            double[] demandAmount = new double[1];
            demandAmount[0] = totalAvailable;

            Int32[] demandpriorityType = new Int32[1];
            double[] demandpriorityValue = new double[1];
            demandpriorityValue[0] = 0;

            double[] demandstandarddev = new double[1];
            demandstandarddev[0] = 0;

            demandpriorityType[0] = 2;  // fixed amount

            // Overwrites the caller's priorityType: zero deviation gives FixedPrice, any other
            // value Normal. GetMarketPrice then turns negative deviations into FixedPrice.
            for (int it = 0; it < len; it++)
            {
                priorityType[it] = (int)DistributionTypes.Normal;

                if (standardDeviation[it] == 0)
                {
                    priorityType[it] = (int)DistributionTypes.FixedPrice;
                }
            }

            double Factor;
            double Factor2;
            // demandisinteger is passed for both sides, so totalAvailable is truncated too.
            double marketPrice = GetMarketPrice(requestedAmount, demandisinteger, priorityType, priorityValue, standardDeviation, demandAmount, demandisinteger, demandpriorityType, demandpriorityValue, demandstandarddev, out Factor, out Factor2);
            for (int it = 0; it < len; it++)
            {
                // True only for NaN, the no-market result.
                if (marketPrice!=marketPrice)
                {
                    allocationAmount[it] = 0;
                }
                else if (standardDeviation[it] > 0) // normally distributed
                {
                    allocationAmount[it] = NormalDistribution.RemainingDensityQuantity(marketPrice, priorityValue[it], standardDeviation[it], requestedAmount[it]);
                }
                else if (marketPrice > priorityValue[it])
                {
                    allocationAmount[it] = 0;
                }
                else if (marketPrice < priorityValue[it])
                {
                    allocationAmount[it] = requestedAmount[it];
                }
                else
                {
                    // Only a fixed request at exactly the market price is split: demand factor 0.6
                    // on a request of 10 gives 6.
                    allocationAmount[it] = Factor * requestedAmount[it];
                }
            }

            if (demandisinteger)
            {
                double[] wholeAllocation = BalanceToWhole(allocationAmount, requestedAmount);
                for (int ii = 0; ii < len; ii++)
                {
                    allocationAmount[ii] = wholeAllocation[ii];
                }
            }

            return marketPrice;
        }
        /// <summary>
        /// Returns the market price and fills demandAllocation and supplyAllocation. Amounts may
        /// already be truncated in place by GetMarketPrice, so allocations use the truncated
        /// values.
        /// </summary>
        public static double AllocateMarket(double[] demandAmount, Int32[] demandPriorityType, double[] demandPriority, double[] demandStandardDeviation, double[] demandAllocation
            , double[] supplyAmount, Int32[] supplyPriorityType, double[] supplyPriority, double[] supplyStandardDeviation, double[] supplyAllocation, Boolean demandisinteger = false, Boolean supplyisinteger = false)
        {
            double theDemandFactor;
            double theSupplyFactor;
            double marketPrice = GetMarketPrice(demandAmount, demandisinteger,demandPriorityType, demandPriority, demandStandardDeviation, supplyAmount, supplyisinteger,supplyPriorityType, supplyPriority, supplyStandardDeviation,out theDemandFactor,out theSupplyFactor);
            int nDemandPrices = demandAmount.Count();

            for (int it = 0; it < nDemandPrices; it++)
            {
                // Fixed blocks priced above the market get everything, those below get nothing,
                // and those exactly at it get the demand factor's share.
                if (demandAmount[it] > 0)
                {
                    if (demandStandardDeviation[it] > 0)
                    {
                        demandAllocation[it] = NormalDistribution.RemainingDensityQuantity(marketPrice, demandPriority[it], demandStandardDeviation[it], demandAmount[it]);
                    }
                    else if (marketPrice > demandPriority[it])
                        demandAllocation[it] = 0;
                    else if (marketPrice < demandPriority[it])
                        demandAllocation[it] = demandAmount[it];
                    else
                        demandAllocation[it] = theDemandFactor * demandAmount[it];
                }
                else
                    demandAllocation[it] = 0;
            }

            if (demandisinteger)
            {
                double[] wholeAllocation = BalanceToWhole(demandAllocation, demandAmount);
                for (int ii = 0; ii < nDemandPrices; ii++)
                {
                    demandAllocation[ii] = wholeAllocation[ii];
                }
            }

            // Total demand allocation bounds what supply delivers; with none, all supply gets 0.
            double sumamount = 0;
            for (int i = 0; i < nDemandPrices; i++)
                sumamount += demandAllocation[i];

            int nSupplyPrices = supplyAmount.Count();
            if (sumamount == 0)
            {
                for (int it = 0; it < nSupplyPrices; it++)
                {
                    supplyAllocation[it] = 0;
                }

                return marketPrice;
            }

            for (int it = 0; it < nSupplyPrices; it++)
            {
                // Mirrors demand: fixed supply priced below the market delivers all, above it
                // nothing, at it the supply factor's share.
                if (supplyStandardDeviation[it] > 0)
                {
                    supplyAllocation[it] = NormalDistribution.CumulativeDensityQuantity(marketPrice, supplyPriority[it], supplyStandardDeviation[it], supplyAmount[it]);
                }
                else if (marketPrice > supplyPriority[it])
                    supplyAllocation[it] = supplyAmount[it];
                else if (marketPrice < supplyPriority[it])
                    supplyAllocation[it] = 0;
                else
                    supplyAllocation[it] = theSupplyFactor * supplyAmount[it];
            }


            if (supplyisinteger)
            {
                double[] wholeAllocation = BalanceToWhole(supplyAllocation, supplyAmount);
                for (int ii = 0; ii < nSupplyPrices; ii++)
                {
                    supplyAllocation[ii] = wholeAllocation[ii];
                }
            }

            double sumsupplyallocation = 0;
            for (int i = 0; i < nSupplyPrices; i++)
                sumsupplyallocation += supplyAllocation[i];

            double difference = (sumsupplyallocation - sumamount);

            // Without integer flags, supply above demand by more than 0.01 is scaled down in
            // proportion. Example: demand 90 and supply 100 give multiplier 0.9 on every block.
            if (difference > 0.01 && !supplyisinteger && !demandisinteger)
            {
                double adjustmultiplier = 0;

                if (sumamount > 0)
                {
                    adjustmultiplier = (sumamount / sumsupplyallocation);
                }

                for (int it = 0; it < nSupplyPrices; it++)
                {
                    supplyAllocation[it] *= adjustmultiplier;
                }
            }

            return marketPrice;
        }

        /// <summary>
        /// Normal blocks add RemainingDensityQuantity. Every other type adds its whole amount while
        /// the price is at or below its priority, so fixed demand never grows as price rises.
        /// </summary>
        public static double DemandAtPrice(double price, double[] requestedAmount, Int32[] priorityType, double[] priorityValue, double[] standardDeviation)
        {
           double val = 0.0;
            for (int itdemand = 0; itdemand < requestedAmount.Length; itdemand++)
            {
                if (priorityType[itdemand] == (int)DistributionTypes.Normal)
                {
                    val += NormalDistribution.RemainingDensityQuantity(price, priorityValue[itdemand], standardDeviation[itdemand], requestedAmount[itdemand]);  // normal distribution
                }
                else
                {
                    if (price <= priorityValue[itdemand])  // 10 should be less than 100 if someone pays $100
                    {
                        val += requestedAmount[itdemand];
                    }
                }
            }
            
            return val;
        }

        /// <summary>
        /// Normal blocks add CumulativeDensityQuantity. Fixed-price blocks add their whole amount
        /// once the price reaches their priority, and FixedAmount blocks add it at any price.
        /// </summary>
        public static double SupplyAtPrice(double price, double[] availableAmount, Int32[] priorityType, double[] priorityValue, double[] standardDeviation)
        {
            double val = 0.0;
            for (int itsupply = 0; itsupply < availableAmount.Length; itsupply++)
            {
                if (priorityType[itsupply] == (int)DistributionTypes.Normal)  // normal distribution
                {
                    val += NormalDistribution.CumulativeDensityQuantity(price, priorityValue[itsupply], standardDeviation[itsupply], availableAmount[itsupply]);
                }
                else
                {
                    if (price >= priorityValue[itsupply] || priorityType[itsupply] == (int)DistributionTypes.FixedAmount ) // priority is less than offer or fixed amount
                    {
                        val += availableAmount[itsupply];
                    }
                }
            }
            
            return val;
        }

        /// <summary>
        /// Rounds fractional allocations to whole numbers with the same truncated total. Leftover
        /// units go to the largest fractional parts, at most one unit each.
        /// </summary>
        public static double[] BalanceToWhole(double[] incoming, double[] available)
        {
            int incominglen = incoming.Length;
            double balanceAmount = 0;
            for (int itincoming = 0; itincoming < incominglen; itincoming++)
            {
                balanceAmount += incoming[itincoming];
            }

            // The 0.02 lets a total a hair under a whole number count as it, without rounding
            // further up: 4.99 gives 5, but 4.9 gives 4.
            balanceAmount = Math.Truncate(balanceAmount + 0.02); // used to be round but the whole amount cannot go over  (take into account rounding) 

            double[] wholeShares = new double[incominglen];
            double[] decimalremain = new double[incominglen];
            int[] index = new int[incominglen];
            for (int itincoming = 0; itincoming < incominglen; itincoming++)
            {
                wholeShares[itincoming] = Math.Truncate(incoming[itincoming]);
                decimalremain[itincoming] = wholeShares[itincoming] - incoming[itincoming];
                balanceAmount -= wholeShares[itincoming];
                index[itincoming] = itincoming;
            }

            // Sorting whole minus value ascending puts the largest fractions first. Example: 1.5,
            // 2.5 and 0.99 total 4.99, so the target is 5. Truncating gives 1, 2 and 0, leaving 2
            // units. Index 2 gains one, then one of the 0.5 entries, since Array.Sort keeps no
            // order among equal keys.
            Array.Sort(decimalremain, index);
            for (int itincoming = 0; itincoming < incominglen; itincoming++)
            {
                if (balanceAmount < 0.1)
                    break;

                int indexitem = index[itincoming];
                wholeShares[indexitem]++;
                balanceAmount -= 1;
            }

            return wholeShares;
        }
    }
}
