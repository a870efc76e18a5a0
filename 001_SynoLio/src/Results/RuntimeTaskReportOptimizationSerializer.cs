/*
 * Writes and reads an optimization report as a gzip-compressed binary stream with a fixed field
 * order. SaveToFile builds the whole payload in a MemoryStream through BinaryWriter and then
 * compresses it to disk. LoadFromFile decompresses the file and reads the same sequence back: the
 * version string, an int-keyed info dictionary, the time axis, the field descriptors and the
 * records. Any change to the write order must be mirrored in the load order, because the format
 * has no field tags beyond the info dictionary keys.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SynoLio.Results;

namespace SynoLio.Results
{
    public static class RuntimeTaskReportOptimizationSerializer
    {
        public const string FileExtension = "vorp";
        private static readonly Version SerializerVersion = new Version(0,1,0,0);
        /// <summary>
        /// Keys of the info dictionary. Loading looks up all three keys, so a file that lacks one
        /// throws KeyNotFoundException.
        /// </summary>
        private static int REPORT_UNIQUEID = 1000;
        private static int REPORT_NAME = 1001;
        private static int REPORT_PAYOFFNAMESTARTINDEX = 1002;

        #region Saving

        /// <summary>
        /// Creates a new VORP file.
        /// </summary>
        public static void SaveToFile(RuntimeTaskReportOptimization rep, string filename, bool b)
        {
            using (var memoryStream = new MemoryStream())
            {
                using (var binaryWriter = new BinaryWriter(memoryStream))
                {
                    binaryWriter.Write(SerializerVersion.ToString());

                    // Scalar report properties are stored as strings keyed by int. The payoff
                    // start index is turned into text here and parsed back with int.Parse on load.
                    var infoDictionary = new Dictionary<int, string>()
                    {
                        { REPORT_UNIQUEID, rep.UniqueID },
                        { REPORT_NAME, rep.Name },
                        { REPORT_PAYOFFNAMESTARTINDEX, rep.PayoffNameStartIndex.ToString() },
                    };
                    binaryWriter.Write(infoDictionary);
                    // The flag decides which time array follows. Only that array is written,
                    // preceded by its length.
                    binaryWriter.Write(rep.UsingCalendarTime);
                    if (rep.UsingCalendarTime)
                    {
                        binaryWriter.Write(rep.CalendarTimes.Length);
                        foreach (var time in rep.CalendarTimes)
                        {
                            // Calendar times are stored as their ToString text and read back with
                            // DateTime.Parse.
                            binaryWriter.Write(time.ToString());
                        }
                    }
                    else
                    {
                        binaryWriter.Write(rep.Times.Length);
                        foreach (var time in rep.Times)
                        {
                            binaryWriter.Write(time);
                        }
                    }

                    binaryWriter.Write(rep.FieldInfos.Length);

                    foreach (var field in rep.FieldInfos)
                    {
                        // Null descriptor strings are written as empty, so after a load they come
                        // back as empty strings rather than null.
                        binaryWriter.Write(field.EntityType ?? string.Empty);
                        binaryWriter.Write(field.EntityName ?? string.Empty);
                        binaryWriter.Write(field.VariableName ?? string.Empty);
                        binaryWriter.Write(field.DisplayName ?? string.Empty);
                    }

                    // A null record list is written as a count of zero, which the loader reads as
                    // no records.
                    var recordCount = rep.Records?.Count ?? 0;
                    binaryWriter.Write(recordCount);
                    if (rep.Records != null)
                    {
                        foreach (var record in rep.Records)
                        {
                            binaryWriter.Write(record.IsImprovement);
                            binaryWriter.Write(record.Payoff);
                            binaryWriter.Write(record.Iteration);
                            // Uses the length-prefixed array overload below. The loader reads an
                            // Int32 count followed by that many doubles.
                            binaryWriter.Write(record.FieldValues);
                            // The seed is the last value of each record, and the loader treats it
                            // as optional.
                            binaryWriter.Write(record.Seed);
                        }
                    }

                    // FileMode.Create replaces any existing file. The gzip stream is disposed
                    // before the file stream, so the compressed data is flushed before the file
                    // closes.
                    using (var fileStream = new FileStream(filename, FileMode.Create))
                    {
                        using (var compressionStream = new System.IO.Compression.GZipStream(fileStream, System.IO.Compression.CompressionMode.Compress))
                        {
                            memoryStream.WriteTo(compressionStream);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the entry count, then each key as an Int32 and each value as a length-prefixed
        /// string, in the dictionary's enumeration order.
        /// </summary>
        private static void Write(this BinaryWriter writer, Dictionary<int, string> dict)
        {
            writer.Write(dict.Count);
            foreach (var kvp in dict)
            {
                writer.Write(kvp.Key);
                writer.Write(kvp.Value);
            }
        }

        /// <summary>
        /// A null or empty list is written as just a count of zero, so null and empty read back the
        /// same way.
        /// </summary>
        private static void Write(this BinaryWriter writer, IReadOnlyList<string> arr)
        {
            int count = arr != null ? arr.Count() : 0;
            writer.Write(count);
            if (arr == null || count == 0) return;

            for (var i = 0; i < count; i++)
            {
                writer.Write(arr[i]);
            }
        }

        /// <summary>
        /// Same layout as the string overload: an Int32 count, then each double. Null writes a
        /// count of zero.
        /// </summary>
        private static void Write(this BinaryWriter writer, double[] arr)
        {
            int count = arr != null ? arr.Count() : 0;
            writer.Write(count);
            if (arr == null || count == 0) return;

            for (var i = 0; i < count; i++)
            {
                writer.Write(arr[i]);
            }
        }

        #endregion

        #region Loading

        /// <summary>
        /// Reads the fields in the exact order SaveToFile wrote them. A version mismatch throws
        /// before anything else is read.
        /// </summary>
        public static RuntimeTaskReportOptimization LoadFromFile(string filename)
        {
            var report = new RuntimeTaskReportOptimization();
            using (var fileStream = new FileStream(filename, FileMode.Open))
            {
                using (var decompressionStream = new System.IO.Compression.GZipStream(fileStream, System.IO.Compression.CompressionMode.Decompress))
                {
                    using (var reader = new BinaryReader(decompressionStream))
                    {
                        if (string.Compare(reader.ReadString(), SerializerVersion.ToString(), StringComparison.Ordinal) != 0)
                            throw new ApplicationException("Result file was saved with an earlier software version which is incompatible.");

                        var infoDictionary = new Dictionary<int, string>();
                        var count = reader.ReadInt32();
                        for (var i = 0; i < count; i++)
                        {
                            infoDictionary.Add(reader.ReadInt32(), reader.ReadString());
                        }
                        report.Name = infoDictionary[REPORT_NAME];
                        report.UniqueID = infoDictionary[REPORT_UNIQUEID];
                        report.PayoffNameStartIndex = int.Parse(infoDictionary[REPORT_PAYOFFNAMESTARTINDEX]);

                        report.UsingCalendarTime = reader.ReadBoolean();

                        // Both arrays get the stored length, but only the one chosen by the flag
                        // is filled, and the other keeps default values. Example: three calendar
                        // times leave Times as [0, 0, 0].
                        var reportTimeCount = reader.ReadInt32();
                        report.CalendarTimes = new DateTime[reportTimeCount];
                        report.Times = new double[reportTimeCount];
                        if (report.UsingCalendarTime)
                        {
                            for (var i = 0; i < report.CalendarTimes.Length; i++)
                            {
                                report.CalendarTimes[i] = DateTime.Parse(reader.ReadString());
                            }
                        }
                        else
                        {
                            for (var i = 0; i < report.Times.Length; i++)
                            {
                                report.Times[i] = reader.ReadDouble();
                            }
                        }

                        count = reader.ReadInt32();

                        // Each descriptor is read as four strings, in the order they were written.
                        report.FieldInfos = new RuntimeTaskReportOptimization.FieldInfo[count];
                        for (var j = 0; j < count; j++)
                        {
                            report.FieldInfos[j] = new RuntimeTaskReportOptimization.FieldInfo
                            {
                                EntityType = reader.ReadString(),
                                EntityName = reader.ReadString(),
                                VariableName = reader.ReadString(),
                                DisplayName = reader.ReadString(),
                            };
                        }

                        count = reader.ReadInt32();
                        for (var j = 0; j < count; j++)
                        {
                            var isImprovement = reader.ReadBoolean();
                            var payoff = reader.ReadDouble();
                            var iteration = reader.ReadInt32();
                            // The record's value array is length-prefixed, and a count of 0 yields
                            // an empty array.
                            var arrayLength = reader.ReadInt32();
                            var array = new double[arrayLength];
                            for (var i = 0; i < arrayLength; i++)
                            {
                                array[i] = reader.ReadDouble();
                            }

                            // The seed stays -1 when the stream ends before a seed can be read.
                            var seed = -1;
                            try { seed = reader.ReadInt32(); }
                            catch (EndOfStreamException)
                            {
                                // We're here because there's no seed value saved.
                            }

                            // Records are rebuilt through CreateNewRecord, which takes its
                            // arguments in its own order rather than the file order.
                            report.CreateNewRecord(iteration, payoff, isImprovement, array, seed);
                        }
                    }
                }
            }

            return report;
        }

        #endregion
    }
}
