using System;

namespace SynoLio.Results
{
    /// <summary>
    /// Base report class, contains the minimum information to uniquely identify report and fetch relevant info
    /// </summary>
    public class RuntimeTaskReportBase
    {
        public string Name { get; set; }
        public string Filepath { get; set; }
        /// <summary>
        /// Each instance gets a new GUID unless it is assigned.
        /// </summary>
        public string UniqueID { get; set; } = Guid.NewGuid().ToString();
    }
}
