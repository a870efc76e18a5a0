using System;
using System.IO;
using System.Linq;
using System.Reflection;
using SynoLio;
using SynoLio.ModelDescription;
using SynoLio.Sessions;
using SynoLio.Utils;

namespace VentityImpl
{
    /// <summary>
    /// A model opened from its model file, a compiled generated model.
    /// </summary>
    public class ModelDocument
    {
        private ModelDocument(ModelObject modelObj)
        {
            ModelObj = modelObj;
        }

        public ModelObject ModelObj { get; }

        /// <summary>
        /// Returns null when the file is missing or holds no class that derives
        /// VentityRuntimeGlobalsBase and implements IVentityRuntimeGlobals. The flags and the owner
        /// and options are how an editor opens a document; a compiled model file is only read, so
        /// they do not change what is loaded.
        /// </summary>
        public static ModelDocument LoadFromModelFile(string modelFilePath, bool readOnly, bool silent, object owner, object options)
        {
            if (!File.Exists(modelFilePath))
            {
                return null;
            }
            Type globalsType;
            try
            {
                globalsType = Assembly.LoadFrom(modelFilePath).GetDerivedTypes(typeof(VentityRuntimeGlobalsBase))
                    .FirstOrDefault(t => typeof(IVentityRuntimeGlobals).IsAssignableFrom(t) && !t.IsAbstract);
            }
            catch (BadImageFormatException)
            {
                return null;
            }
            return globalsType == null ? null : new ModelDocument(new ModelObject(modelFilePath, globalsType));
        }
    }
}
