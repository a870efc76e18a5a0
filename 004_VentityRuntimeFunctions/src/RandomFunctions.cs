/*
 * Declares random functions, each with a VentityFuncSpecAttribute that carries a function name, a
 * description text, the randomformula identifier type and, for all but Random, a signature text.
 * Every method body returns double.NaN whatever its arguments, so calling these methods directly
 * never yields a random value. Overloads of the same method are told apart in the attribute by a
 * function name ending in an underscore.
 */
using System;
using MathNet.Numerics.Distributions;
using SynoLio;

namespace VentityRuntimeFunctions
{
    public static class RandomFunctions
    {
        /// <summary>
        /// Takes no arguments, and its attribute passes no signature text.
        /// </summary>
        [VentityFuncSpecAttribute("Random", "Returns a random double from 0 to 1.", ObjectIdentifierType.randomformula)]
        public static double Random()
        {
            return double.NaN;
        }

        [VentityFuncSpecAttribute("RandomNormal", "RandomNormal(mean, stdev) : Returns a random double from 0 to 1.", "RandomNormal(mean, stdev)", ObjectIdentifierType.randomformula)]
        public static double Random_Normal(double mean, double stddev)
        {
            return double.NaN;
        }

        /// <summary>
        /// Four-argument overload; its function name ends in an underscore so it differs from the
        /// two-argument form's name, while its signature text still reads RandomNormal.
        /// </summary>
        [VentityFuncSpecAttribute("RandomNormal_", "RandomNormal(mean, stdev, min, max) : Returns a random double from min to max.", "RandomNormal(mean, stdev, min, max)", ObjectIdentifierType.randomformula)]
        public static double Random_Normal(double mean, double stddev, double min, double max)
        {
            return double.NaN;
        }

        [VentityFuncSpecAttribute("RandomUniform", "RandomUniform(from,to) : Returns a random double from \"from\" to \"to\".", "RandomUniform(from,to)", ObjectIdentifierType.randomformula)]
        public static double Random_Uniform(double from, double to)
        {
            return double.NaN;
        }

        [VentityFuncSpecAttribute("RandomBernoulli", "RandomBernoulli(probability) : Returns 1 if random is smaller than probability, otherwise returns 0.", "RandomBernoulli(probability)", ObjectIdentifierType.randomformula)]
        public static double Random_Bernoulli(double prob)
        {
            return double.NaN;
        }

        /// <summary>
        /// trials is a double, although the signature text names it N.
        /// </summary>
        [VentityFuncSpecAttribute("RandomBinomial", "RandomBinomial(probability, N) : Returns Returns 1 if random is smaller than probability, otherwise returns 0, in n trials.", "RandomBinomial(probability, N)", ObjectIdentifierType.randomformula)]
        public static double Random_Binomial(double prob, double trials)
        {
            return double.NaN;
        }

        [VentityFuncSpecAttribute("RandomPoisson", "RandomPoisson(x, min, max) : RandomPoisson distribution.", "RandomPoisson(x, min, max)", ObjectIdentifierType.randomformula)]
        public static double Random_Poisson(double x, double min, double max)
        {
            return double.NaN;
        }

        /// <summary>
        /// One-argument overload, named with a trailing underscore so it differs from the
        /// three-argument RandomPoisson name.
        /// </summary>
        [VentityFuncSpecAttribute("RandomPoisson_", "RandomPoisson(x) : RandomPoisson distribution.", "RandomPoisson(x)", ObjectIdentifierType.randomformula)]
        public static double Random_Poisson(double x)
        {
            return double.NaN;
        }

        [VentityFuncSpecAttribute("RandomExponential", "RandomExponential(x) : RandomExponential distribution.", "RandomExponential(x)", ObjectIdentifierType.randomformula)]
        public static double Random_Exponential(double x)
        {
            return double.NaN;
        }

        /// <summary>
        /// The signature text, not the description, lists the parameters shape and rate.
        /// </summary>
        [VentityFuncSpecAttribute("RandomGamma", "RandomGamma(x) : RandomGamma distribution.", "RandomGamma(shape, rate)", ObjectIdentifierType.randomformula)]
        public static double Random_Gamma(double shape, double rate)
        {
            return double.NaN;
        }

        /// <summary>
        /// The signature text gives the parameter order as lower, upper, then peak.
        /// </summary>
        [VentityFuncSpecAttribute("RandomTriangular", "RandomTriangular(x) : RandomTriangular distribution.", "RandomTriangular(lower, upper, peak)", ObjectIdentifierType.randomformula)]
        public static double Random_Triangular(double lower, double upper, double peak)
        {
            return double.NaN;
        }

        [VentityFuncSpecAttribute("RandomBeta", "RandomBeta(x) : RandomBeta distribution.", "RandomBeta(a, b)", ObjectIdentifierType.randomformula)]
        public static double Random_Beta(double a, double b)
        {
            return double.NaN;
        }

        [VentityFuncSpecAttribute("RandomWeibull", "RandomWeibull(x) : RandomWeibull distribution.", "RandomWeibull(shape, scale)", ObjectIdentifierType.randomformula)]
        public static double Random_Weibull(double shape, double scale)
        {
            return double.NaN;
        }

        /// <summary>
        /// Parameters p and n appear as prob and numsamples in the signature text.
        /// </summary>
        [VentityFuncSpecAttribute("RandomNegativeBinomial", "RandomNegativeBinomial(x) : RandomNegativeBinomial distribution.", "RandomNegativeBinomial(prob, numsamples)", ObjectIdentifierType.randomformula)]
        public static double Random_NegativeBinomial(double p, double n)
        {
            return double.NaN;
        }
    }
}
