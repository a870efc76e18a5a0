/*
 * Samples linearly between p[0] and p[1], e.g. bounds 2 and 6 with a random 0.25 give 2 + 0.25 * 4
 * = 3.
 */
using System.Linq;

namespace SynoLio.Sensitivity
{
    public class SensitivityDistributionUniform : SensitivityDistributionBase
    {
        /// <summary>
        /// The upper bound defaults to 1, and Clone copies Params into a new array so the copy can
        /// be edited alone.
        /// </summary>
        public SensitivityDistributionUniform()
        {
            //min
            //max
            Params[1] = 1;
        }

        public override SensitivityDistributionType Type => SensitivityDistributionType.Uniform;

        public override int ParamCount => 2;

        public override double GetValue(double[] p, VentityRandomServer sensitivityRandomServer)
        {
            var r = sensitivityRandomServer.NextDouble();
            var a = p[0];
            var b = p[1];
            return a + r * (b - a);
        }

        public override object Clone()
        {
            return new SensitivityDistributionUniform
            {
                Params = Params.ToArray()
            };
        }
    }
}
