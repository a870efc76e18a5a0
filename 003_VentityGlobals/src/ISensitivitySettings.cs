/*
 * Cloneable sensitivity settings: a noise seed, a sample cap and the sampling scheme.
 */
namespace VentityGlobals
{
    public interface ISensitivitySettings : System.ICloneable
    {
        int NoiseSeed { get; set; }
        int MaxSamples { get; set; }
        SensitivitySamplingType SamplingType { get; set; }
    }
}
