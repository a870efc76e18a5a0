using VentityImpl;
using SynoLio;
using SynoLio.Results;
using SynoLio.ModelDescription;
using VE_RuntimeManager;

namespace VentityAPI
{
    /// <summary>
    /// Container of details of a model session
    /// </summary>
    class ModelSession
    {
        /// <summary>
        /// This identifies the session, and API calls take this value as their session id argument.
        /// </summary>
        public int ID { get; set; }

        public string ModelName { get; set; }

        public string ModelDir { get; set; }

        public string ModelFullPath { get; set; }
    }
}
