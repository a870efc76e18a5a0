namespace SynoLio.MathUtils
{
    public class PoissonBinomial
    {
        /// <summary>
        /// Computes P(startofrange &lt;= successes &lt;= endofrange) for independent trials with
        /// the given probabilities. An empty array or a start outside 0..probs.Length returns 0.
        /// </summary>
        public static double PoissonBinomialPMFRange(double[] probs, int startofrange, int endofrange = int.MaxValue)
        {
            int numberOfProbs = probs.Length;
            if (numberOfProbs <= 0) { return 0; }
            if (startofrange < 0 || startofrange > numberOfProbs) { return 0; }


            // if the end of range >= the number of elements in the array of probabilities, use simpler algoritm
            if (endofrange >= numberOfProbs)
            {
                // make probability array with one more element in it to hold the target 
                double[] fullarray = new double[startofrange + 1];
                // fullarray[k] holds P(k successes so far); before any trial, zero successes is
                // certain.
                fullarray[0] = 1;  // seed it off 

                // set up an iterative loop
                for (int socket = 0; socket < numberOfProbs; socket++)
                {
                    double prob = probs[socket];
                    int lastindex = socket;
                    // Only counts up to startofrange are tracked, and the top cell absorbs
                    // everything at or above it. So fullarray[startofrange] ends as P(successes >=
                    // startofrange), which matches an open-ended range.
                    if (lastindex > startofrange - 1) { lastindex = startofrange - 1; }

                    // Walks downward so that each cell is moved on before the cell below adds into
                    // it; going upward would count one trial twice.
                    while (lastindex >= 0)
                    {
                        // calculate variable to help speed calculation and  reduce roundoff error
                        double pmf = fullarray[lastindex] * prob;
                        // remove contents to avoid roundoff error
                        fullarray[lastindex + 1] += pmf;
                        // Subtracting instead of multiplying by (1 - prob) keeps the column total
                        // at exactly what was moved. Example: prob 0.3 on [1,0] gives [0.7,0.3].
                        fullarray[lastindex] -= pmf;

                        --lastindex;
                    }

                }
                return fullarray[startofrange];
            }

            // the range of the calculation is within the bounds of the number of elements in the probability array, requiring a slightly different algorithm
            else
            {
                // An empty range has zero probability.
                if (endofrange < startofrange) { return 0; }

                // make probability array with one more element in it
                double[] fullarray = new double[numberOfProbs+1];  // have to determine probability of all numbers 
                fullarray[0] = 1;  // seed it off 

                // set up an iterative loop
                for (int socket = 0; socket < numberOfProbs; socket++)
                {
                    double prob = probs[socket];
                    int lastindex = socket;
                    // Cells above endofrange+1 are never filled. That is harmless, since only
                    // cells startofrange..endofrange are summed.
                    if (lastindex > endofrange) { lastindex = endofrange; }

                    while (lastindex >= 0)
                    {
                        // calculate variable to help speed calculation and  reduce roundoff error
                        double pmf = fullarray[lastindex] * prob;
                        // remove contents to avoid roundoff error
                        fullarray[lastindex + 1] += pmf;
                        fullarray[lastindex] -= pmf;

                        --lastindex;
                    }

                }
                // Sums the exact-count cells from startofrange through endofrange inclusive.
                double retval = fullarray[startofrange];
                int restofrange = startofrange;
                while (restofrange < endofrange)
                {
                    retval += fullarray[++restofrange];
                }
                return retval;
            }
        }

        /// <summary>
        /// Returns P(successes &lt;= targetNumber), computed as 1 minus the top cell, which
        /// collects every count above targetNumber. A target outside 0..probs.Length returns 0.
        /// </summary>
        public static double PoissonBinomialCDF(double[] probs, int targetNumber)
        {
            int numberOfProbs = probs.Length;
            if (numberOfProbs <= 0) { return 0; }
            if (targetNumber < 0 || targetNumber > numberOfProbs) { return 0; }

            // make probability array with one more element in it to hold the target 
            double[] fullarray = new double[targetNumber+2];  // have to determine probability of second number as well
            fullarray[0] = 1;  // seed it off 

            // set up an iterative loop
            for (int socket = 0; socket < numberOfProbs; socket++)
            {
                double prob = probs[socket];
                int lastindex = socket;
                // Capping at targetNumber makes cell targetNumber+1 absorb every count greater
                // than targetNumber.
                if(lastindex > targetNumber) { lastindex = targetNumber; }

                while(lastindex>=0)
                {
                    // calculate variable to help speed calculation and  reduce roundoff error
                    double pmf = fullarray[lastindex] * prob;
                    // remove contents to avoid roundoff error
                    fullarray[lastindex + 1] += pmf;
                    fullarray[lastindex] -= pmf;

                    --lastindex;
                }

            }
            // Example: probs {0.5,0.5}, target 0 gives the top cell 0.75 and a result of 0.25.
            return 1 - fullarray[targetNumber+1];
        }
    }
}
