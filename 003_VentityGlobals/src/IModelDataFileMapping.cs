using System;
using VentityGlobals.CommonModelStructure;

namespace VentityGlobals
{
    /// <summary>
    /// An interface for mapping Model Data Set file entity types' keys/variables/attributes to Entity Types keys/variables/attributes
    /// </summary>
    public interface IModelDataFileMapping
    {
        /// <summary>
        /// The name of the mapping, as a string
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// The Guid of the mapping.
        /// </summary>
        string Guid { get; set; }

        /// <summary>
        /// A description of the time series data.
        /// </summary>
        string TimeSeriesDataDescription { get; set; }
        /// <summary>
        /// A reference to the file.
        /// </summary>
        IModelDataSetFile File { get; set; }
        /// <summary>
        /// A single mapping (between Entity Types in the file to Entity Types in the model.
        /// </summary>
        SynoLio.ListOfMappings Mappings { get; set; }
        /// <summary>
        /// Write Data to a file.
        /// </summary>
        /// <param name="filePath"></param>
        void WriteData(string filePath);
        /// <summary>
        /// Read data from a file.
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        IModelDataFileMapping ReadData(string filePath);
    }
}
