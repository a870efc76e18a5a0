using System;
using SynoLio.Sessions;

namespace SynoLio.ModelDescription
{
    /// <summary>
    /// Readies a model for running: creates its globals and a session over them. The session
    /// checks the model's entity type information as it is built; nothing is run.
    /// </summary>
    public class ModelChecker
    {
        private readonly ModelObject _model;

        public ModelChecker(ModelObject model)
        {
            _model = model;
        }

        public IVentityRuntimeGlobals Globals { get; private set; }

        public VentitySession Session { get; private set; }

        public void PrepareModelForRun()
        {
            Globals = (IVentityRuntimeGlobals)Activator.CreateInstance(_model.GlobalsType);
            Session = new VentitySession(Globals);
        }
    }
}
