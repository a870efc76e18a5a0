using System;

namespace SynoLio
{
    /// <summary>
    /// A named, Guid-identified mapping between a data set file and its column mappings.
    /// </summary>
    public interface IModelDataFileMapping
    {
        string Name { get; set; }
        string Guid { get; set; }
        string TimeSeriesDataDescription { get; set; }
        IModelDataSetFile File { get; set; }
        ListOfMappings Mappings { get; set; }

        /// <summary>
        /// Will write out this object to the file specified.
        /// </summary>
        void WriteData(string filePath);
        /// <summary>
        /// Returns the mapping it has read, so callers should use the returned object.
        /// </summary>
        IModelDataFileMapping ReadData(string filePath);
    }
}
