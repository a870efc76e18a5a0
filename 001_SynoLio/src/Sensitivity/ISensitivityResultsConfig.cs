using System;
using System.Linq;
using SynoLio.Utils;

namespace SynoLio.Sensitivity
{
    /// <summary>
    /// This interface does not derive from IModelDataNode so it cannot be passed to the model.
    /// </summary>
    public interface ISensitivityResultsConfig : ICloneable
    {
        string Path { get; set; }
        FileTypeSpecifier FileFormat { get; set; }
    }
}
