/*
 * Draws a normal sample cut to [min, max] by rejection, reading min, max, mean and standard
 * deviation from p in that order.
 */
using System.Linq;

namespace SynoLio.Sensitivity
{
    public class SensitivityDistributionNormal : SensitivityDistributionBase
    {
        public override SensitivityDistributionType Type => SensitivityDistributionType.Normal;

        public override int ParamCount => 4;

        public override double GetValue(double[] p, VentityRandomServer sensitivityRandomServer)
        {
            var min = p[0];
            var max = p[1];
            var mean = p[2];
            var sd = p[3];
            if (sd < 0)
            {
                // A negative standard deviation yields NaN instead of a sample.
                return double.NaN;
            }
            // Up to 2000 draws are tried, and a draw equal to min or max is accepted; if none
            // lands in range, the uniform fallback below is used.
            for (var i = 0; i < 2000; i++)
            {
                var r = sensitivityRandomServer.Random_Normal(mean, sd);
                if (r < min || r > max) continue;
                return r;
            }
            //tried enough. Give up and fall back to a uniform value between min and max.
            var r2 = sensitivityRandomServer.NextDouble();
            return min + r2 * (max - min);
        }
        public double Mean
        {
            // Mean and StandardDeviation act on Params, whereas GetValue reads the p array passed
            // in.
            get => Params[2];
            set => Params[2] = value;
        }
        public double StandardDeviation
        {
            get => Params[3];
            set => Params[3] = value;
        }

        public override object Clone()
        {
            return new SensitivityDistributionNormal
            {
                Params = Params.ToArray()
            };
        }
    }
}
