/*
 * Normal-distribution functions for models, plus GammaLn. NormalCDF does not integrate the
 * density. It reads a static table of cumulative probabilities indexed by the distance from the
 * mean, interpolates between neighbouring entries with a quadratic, and mirrors the result for
 * values below the mean. The range overloads call NormalCDF twice to find the probability mass
 * between minrange and maxrange and rescale by it. NormalLikelihood evaluates the density formula
 * directly with the shared constant likelihoodconstant. GammaLn passes its argument to Math.NET
 * Numerics and returns NaN if that call throws.
 */
using MathNet.Numerics;
using System;
using SynoLio;

namespace VentityRuntimeFunctions
{
    public static partial class CustomFunctions
    {
        /// <summary>
        /// 1/sqrt(2π), about 0.398942, is the normal density at the mean for unit standard
        /// deviation; it is computed once when the type is initialized.
        /// </summary>
        static double likelihoodconstant = 1 / Math.Sqrt(2 * Math.PI);

        /// <summary>
        /// NormalCDF indexes this table by the distance from the mean in hundredths of a standard
        /// deviation. The first entry, 0.5, is the value at the mean, and later entries rise toward
        /// 1.
        /// </summary>
        private static readonly double[] CumulativeDensityTable = new double[]{
            0.5, 0.503989379, 0.507978354, 0.511966527, 0.515953499, 0.519938873,
            0.523922253, 0.52790324, 0.53188144, 0.535856456, 0.539827896, 0.543795334,
            0.54775847, 0.551716823, 0.555670033, 0.559617712, 0.563559473,
            0.567494933, 0.571423709, 0.57534542, 0.579259687, 0.583166134, 0.587064387,
            0.590954073, 0.594834824, 0.598706274, 0.602568057, 0.606419814, 0.610261186,
            0.614091818, 0.617911357, 0.621719457, 0.62551577, 0.629300019, 0.633071673,
            0.63683059, 0.640576374, 0.644308699, 0.64802724, 0.651731677, 0.655421697,
            0.659096986, 0.662757237, 0.666402148, 0.67003142, 0.673644759, 0.677241874,
            0.680822481, 0.684386299, 0.687933051, 0.691462467, 0.694974281, 0.698468229,
            0.701944056, 0.705401511, 0.708840345, 0.712260318, 0.715661192, 0.719042736,
            0.722404724, 0.725746935, 0.729069152, 0.732371166, 0.73565277, 0.738913765,
            0.742153956, 0.745373154, 0.748571176, 0.751747842, 0.754902979, 0.758036422,
            0.761148006, 0.764237576, 0.767304982, 0.770350076, 0.77337272, 0.776372779,
            0.779350124, 0.782304631, 0.785236183, 0.788144666, 0.791029974, 0.793892006,
            0.796730665, 0.799545861, 0.802337508, 0.805105527, 0.807849842, 0.810570386,
            0.813267094, 0.815939908, 0.818588775, 0.821213646, 0.82381448, 0.826391238,
            0.828943888, 0.831472403, 0.83397676, 0.836456943, 0.838912939, 0.84134474,
            0.843752345, 0.846135756, 0.84849498, 0.850830029, 0.853140919, 0.855427672,
            0.857690314, 0.859928875, 0.86214339, 0.864333898, 0.866500433, 0.868643073,
            0.870761839, 0.872856799, 0.874928011, 0.876975542, 0.878999459, 0.880999834,
            0.882976744, 0.884930268, 0.886860491, 0.888767499, 0.890651383, 0.892512238,
            0.894350161, 0.896165253, 0.897957619, 0.899727366, 0.901474606, 0.903199451,
            0.904902018, 0.906582427, 0.908240802, 0.909877266, 0.911491948, 0.913084979,
            0.914656492, 0.916206622, 0.917735507, 0.919243289, 0.920730109, 0.922196112,
            0.923641445, 0.925066257, 0.9264707, 0.927854925, 0.929219087, 0.930563344,
            0.931887852, 0.933192771, 0.934478263, 0.93574449, 0.936991617, 0.938219807,
            0.939429229, 0.94062005, 0.941792438, 0.942946563, 0.944082597, 0.945200711,
            0.946301077, 0.94738387, 0.948449263, 0.949497431, 0.950528549, 0.951542794,
            0.952540341, 0.953521368, 0.954486051, 0.955434568, 0.956367097, 0.957283815,
            0.958184901, 0.959070532, 0.959940886, 0.960796142, 0.961636477, 0.962462069,
            0.963273096, 0.964069734, 0.964852162, 0.965620555, 0.966375089, 0.967115942,
            0.967843287, 0.9685573, 0.969258155, 0.969946026, 0.970621086, 0.971283507,
            0.971933461, 0.972571119, 0.97319665, 0.973810244, 0.97441201, 0.975002175, 0.975580885,
            0.976148306, 0.976704602, 0.977249938, 0.977784475, 0.978308376, 0.978821799,
            0.979324905, 0.979817852, 0.980300797, 0.980773894, 0.981237299, 0.981691164,
            0.982135643, 0.982570884, 0.982997038, 0.983414253, 0.983822675, 0.984222449,
            0.98461372, 0.984996631, 0.985371321, 0.985737932, 0.986096601, 0.986447466,
            0.986790661, 0.987126322, 0.98745458, 0.987775567, 0.988089412, 0.988396244,
            0.988696189, 0.988989373, 0.989275919, 0.98955595, 0.989829586, 0.990096947,
            0.99035815, 0.990613313, 0.990862548, 0.991105971, 0.991343692, 0.991575823,
            0.991802471, 0.992023745, 0.992239749, 0.992450589, 0.992656367, 0.992857185,
            0.993053143, 0.993244339, 0.993430871, 0.993612833, 0.99379032, 0.993963425,
            0.99413224, 0.994296853, 0.994457354, 0.99461383, 0.994766365, 0.994915046,
            0.995059954, 0.995201171, 0.995338778, 0.995472853, 0.995603474, 0.995730718,
            0.995854658, 0.995975369, 0.996092924, 0.996207393, 0.996318845, 0.996427351,
            0.996532977, 0.996635789, 0.996735852, 0.996833231, 0.996927987, 0.997020181,
            0.997109875, 0.997197128, 0.997281977, 0.997364539, 0.997444809, 0.997522864,
            0.997598756, 0.997672537, 0.99774426, 0.997813974, 0.99788173, 0.997947576,
            0.998011558, 0.998073724, 0.99813412, 0.998192789, 0.998249775, 0.998305122,
            0.998358871, 0.998411062, 0.998461736, 0.998510932, 0.998558689, 0.998605044,
            0.998650033, 0.998693692, 0.998736057, 0.998777162, 0.99881704, 0.998855724,
            0.998893246, 0.998929637, 0.998964929, 0.998999149, 0.999032329, 0.999064496,
            0.999095677, 0.999125901, 0.999155194, 0.999183581, 0.999211088, 0.99923774,
            0.99926356, 0.999288571, 0.999312798, 0.999336262, 0.999358984, 0.999380986,
            0.999402289, 0.999422914, 0.999442878, 0.999462202, 0.999480905, 0.999499004,
            0.999516517, 0.999533462, 0.999549856, 0.999565714, 0.999581052, 0.999595887,
            0.999610233, 0.999624105, 0.999637518, 0.999650485, 0.999663019, 0.999675135,
            0.999686844, 0.99969816, 0.999709094, 0.999719659, 0.999729865, 0.999739724,
            0.999749247, 0.999758445, 0.999767327, 0.999775903, 0.999784184, 0.999792178,
            0.999799895, 0.999807344, 0.999814533, 0.99982147, 0.999828164, 0.999834623,
            0.999840854, 0.999846865, 0.999852663, 0.999858254, 0.999863647, 0.999868846,
            0.999873859, 0.999878692, 0.999883351, 0.999887842, 0.99989217, 0.999896341,
            0.999900359, 0.999904232, 0.999907962, 0.999911555, 0.999915017, 0.99991835,
            0.99992156, 0.999924651, 0.999927628, 0.999930493, 0.999933251, 0.999935906,
            0.999938461, 0.999940919, 0.999943285, 0.999945562, 0.999947752, 0.999949858,
            0.999951884, 0.999953833, 0.999955707, 0.999957509, 0.999959242, 0.999960908,
            0.999962509, 0.999964048, 0.999965527, 0.999966948, 0.999968318, 0.999969626,
            0.999970887, 0.999972098, 0.999973261, 0.999974378, 0.999975451, 0.999976481,
            0.99997747, 0.99997842, 0.999979331, 0.999980206, 0.999981046, 0.999981852,
            0.999982625, 0.999983367, 0.999984078, 0.999984761, 0.999985416, 0.999986044,
            0.999986646, 0.999987223, 0.999987777, 0.999988308, 0.999988817, 0.999989304,
            0.999989772, 0.99999022, 0.999990649, 0.99999106, 0.999991454, 0.999991831,
            0.999992193, 0.999992539, 0.99999287, 0.999993188, 0.999993492, 0.999993783,
            0.999994061, 0.999994326, 0.999994583, 0.999994827, 0.999995061, 0.999995284,
            0.999995498, 0.999995703, 0.999995898, 0.999996086, 0.999996264, 0.999996436,
            0.999996599, 0.999996756, 0.999996905, 0.999997048, 0.999997185, 0.999997315,
            0.99999744, 0.999997559, 0.999997673, 0.999997782, 0.999997885, 0.999997985,
            0.999998079, 0.99999817, 0.999998256, 0.999998339, 0.999998417, 0.999998492,
            0.999998564, 0.999998632, 0.999998698, 0.99999876, 0.999998819, 0.999998876,
            0.99999893, 0.999998982, 0.999999031, 0.999999078, 0.999999122, 0.999999165,
            0.999999206, 0.999999244, 0.999999281, 0.999999316, 0.99999935, 0.999999382,
            0.999999412, 0.999999441, 0.999999469, 0.999999495, 0.99999952, 0.999999544,
            0.999999567, 0.999999588, 0.999999609, 0.999999628, 0.999999647, 0.999999665,
            0.999999682, 0.999999698, 0.999999713, 0.999999727, 0.999999741, 0.999999754,
            0.999999767, 0.999999779, 0.99999979, 0.999999801, 0.999999811, 0.999999821
        };

        /// <summary>
        /// Calculates the normal cumulative probability distribution of a value given the mean and SD
        /// </summary>
        [VentityFuncSpecAttribute("NormalCDF", "NormalCDF(value,mean,standardDeviation): Cumulative probability normal distribution", "NormalCDF(value, mean, standardDeviation)", ObjectIdentifierType.Control)]
        public static double NormalCDF(double value, double mean, double standardDeviation)
        {
            // A zero or negative standard deviation is treated as all mass at the mean, giving a
            // step from 0 to 1 that includes the mean itself. NormalCDF(2, 2, 0) gives 1.
            if (standardDeviation <= 0.0)
            {
                if (value >= mean)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }

            // temp is the one-sided distance in hundredths of a standard deviation; value 1.2345,
            // mean 1 and sd 0.1 give 234.5. The sign is restored at the end.
            double temp = Math.Abs((value - mean) * 100 / standardDeviation);
            // Any NaN in value, mean or standardDeviation reaches this point and is returned as
            // NaN.
            if (double.IsNaN(temp))
            {
                return double.NaN;
            }
            // Beyond 5 standard deviations the probability saturates at 0 or 1; this also keeps x
            // + 2 inside the table. The test is made before the cast, which would overflow for
            // infinite or huge values.
            int x = temp > 500 ? 501 : (int)temp;
            if (x > 500)
            {
                if (value < mean)
                {
                    return 0;
                }
                else
                {
                    return 1;
                }
            }
            // X1diff is the fractional part of temp; for 234.5 it is 0.5 after x = 234, and X1inv
            // is 1 minus it.
            double X1diff = temp - x;
            double X1inv = 1.00 - X1diff;

            // Three consecutive entries are read so the change in step size, which is the
            // curvature of the table, can be estimated.
            double CD = CumulativeDensityTable[x];
            double CD1 = CumulativeDensityTable[x + 1];
            double CD2 = CumulativeDensityTable[x + 2];


            double delta1 = CD1 - CD;
            double delta2 = CD2 - CD1;
            // deltaavg is the mean of the two steps, and deltaslope, equal to (delta1 - delta2) /
            // 2, is half the change between them.
            double deltaavg = (delta1 + delta2) / 2;
            double deltaslope = delta1 - deltaavg;

            // At f = 0 the addition is 0, leaving CD unchanged. At f = 1 it is deltaavg +
            // deltaslope, which equals delta1, landing exactly on the next entry. At f = 0.5 it is
            // 0.5·deltaavg + 0.75·deltaslope, so the curve follows how the table bends.
            double addif = X1diff * deltaavg + deltaslope * (1 - X1inv * X1inv);
            CD += addif;

            // Values at or below the mean use the mirror 1 - CD. At value == mean, temp is 0 and
            // CD is 0.5, so both branches would give 0.5.
            if (value > mean)
            {
                return CD;
            }
            else
            {
                return 1 - CD;
            }
        }

        /// <summary>
        /// Calculates the normal cumulative probability distribution of a value given the mean and SD and allows you to specify the value range over which you want to calculate the probability.
        /// </summary>
        [VentityFuncSpecAttribute("NormalCDF_", "NormalCDF(value,mean,standardDeviation, minrange, maxrange): Cumulative probability normal distribution with the specified rang", "NormalCDF(value, mean, standardDeviation, minrange, maxrange)", ObjectIdentifierType.Control)]
        public static double NormalCDF(double value, double mean, double standardDeviation, double minrange, double maxrange)
        {
            // The result is the probability of falling between minrange and value, given a value
            // between minrange and maxrange. With mean 0, sd 1, minrange 0 and maxrange 5,
            // range_cdf is 0.5 and range_size is about 0.5, so value 0 gives 0. Values outside the
            // range give results below 0 or above 1, with no clamping.
            double range_cdf = NormalCDF(minrange, mean, standardDeviation);
            double range_size = NormalCDF(maxrange, mean, standardDeviation) - range_cdf;

            // NaN is returned when maxrange <= minrange, or when both limits saturate to the same
            // value far out in one tail.
            if (range_size <= 0)
            {
                return double.NaN;
            }

            return (NormalCDF(value, mean, standardDeviation) - range_cdf) / range_size;
        }

        /// <summary>
        /// Calculates the normal likelihood of a value given the mean and SD. Uses SD as sigma.
        /// </summary>
        [VentityFuncSpecAttribute("NormalLikelihood", "NormalLikelihood(value,mean,standardDeviation): Likelihood within a normal distribution", "NormalLikelihood(value, mean, standardDeviation)", ObjectIdentifierType.Control)]
        public static double NormalLikelihood(double value, double mean, double standardDeviation)
        {
            // Dividing by sd·exp(d²/2sd²) is the same as multiplying by exp(-d²/2sd²). At value ==
            // mean with sd 2 the result is 0.398942/2, about 0.1995. A standard deviation of 0
            // yields NaN.
            double d = value - mean;
            return (likelihoodconstant / (standardDeviation * Math.Exp((d * d) / (standardDeviation * standardDeviation) / 2)));
        }

        /// <summary>
        /// Calculates the normal likelihood of a value given the mean and SD over a specified range.  Scales the range to ensure a total probability of 100%. 
        /// </summary>
        [VentityFuncSpecAttribute("NormalLikelihood_", "NormalLikelihood(value,mean,standardDeviation, minrange, maxrange): Likelihood within a normal distribution with the specified range", "NormalLikelihood(value, mean, standardDeviation, minrange, maxrange)", ObjectIdentifierType.Control)]
        public static double NormalLikelihood(double value, double mean, double standardDeviation, double minrange, double maxrange)
        {
            // The density is divided by the probability mass inside the range, so the truncated
            // density integrates to about 1 over it. A range covering the half above the mean has
            // mass 0.5, which doubles the density. The mass comes from the table-based NormalCDF,
            // so it is approximate.
            double range_cdf = NormalCDF(minrange, mean, standardDeviation);
            double range_size = NormalCDF(maxrange, mean, standardDeviation) - range_cdf;
            if (range_size <= 0)
            {
                return double.NaN;
            }

            return NormalLikelihood(value, mean, standardDeviation) / range_size;
        }

        /// <summary>
        /// Gets the natural log of the gamma function of x.
        /// </summary>
        [VentityFuncSpecAttribute("GammaLn", "Returns the natural log of the gamma function of x.", ObjectIdentifierType.Control)]
        public static double GammaLn(double x)
        {
            //This library is able to calculate very high numbers
            try
            {
                // Any exception from the library call is turned into NaN.
                return SpecialFunctions.GammaLn(x);
            }
            catch (Exception)
            {
                return double.NaN;
            }
        }
    }
}
