using System;

namespace SynoLio.Results
{
    /// <summary>
    /// The report, its records and its metadata all go through BinaryFormatter, so every type
    /// written must stay [Serializable].
    /// </summary>
    public partial class RuntimeTaskReportSensitivity
    {
        /// <summary>
        /// Add one sensitivity record to the file
        /// </summary>
        /// <param name="record"></param>
        public void AddRecordToBinaryFile(Record record)
        {
            // Records go back to back after the metadata. A reader has to deserialize them in the
            // same order and with the same compression setting.
            if (isGzipEnabled)
            {
                BiFormatter.Serialize(CompressionStream, record);
            }else
                BiFormatter.Serialize(OutputFile, record);

        }
    }
}
