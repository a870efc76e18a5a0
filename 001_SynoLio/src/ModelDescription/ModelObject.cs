using System;
using System.IO;

namespace SynoLio.ModelDescription
{
    /// <summary>
    /// A compiled model: the generated globals type found in a model file, with the model's name
    /// (the file name without extension) and folder.
    /// </summary>
    public class ModelObject
    {
        public ModelObject(string modelFilePath, Type globalsType)
        {
            ModelFilePath = Path.GetFullPath(modelFilePath);
            GlobalsType = globalsType;
            MyModelChecker = new ModelChecker(this);
        }

        public string Name => Path.GetFileNameWithoutExtension(ModelFilePath);

        public string Folder => Path.GetDirectoryName(ModelFilePath);

        public string ModelFilePath { get; }

        /// <summary>
        /// Derives from VentityRuntimeGlobalsBase and implements IVentityRuntimeGlobals.
        /// </summary>
        public Type GlobalsType { get; }

        public ModelChecker MyModelChecker { get; }
    }
}
