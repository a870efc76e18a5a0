/*
 * Writes sensitivity run reports to disk and reads them back from three layouts. Saving
 * gzip-compresses a BinaryFormatter stream holding one SerializedReport header followed by each
 * Record in list order. Loading checks the first bytes for the gzip signature: compressed files
 * are first read as that formatter stream and, if anything throws, reread as an older layout
 * written field by field with a BinaryReader, while uncompressed files are read as a plain
 * formatter stream. Both formatter readers resolve types through ReportSerializationBinder, which
 * rejects any type outside a fixed set, and both treat the first object as the header.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using SynoLio.Results;

namespace SynoLio.Sensitivity
{
    public static class RuntimeTaskReportSensitivitySerializer
    {
        #region Ids to String Name on Load

        /// <summary>
        /// Keys into the id-to-string table of the older compressed layout; both must be present
        /// there or the dictionary lookup throws KeyNotFoundException.
        /// </summary>
        private readonly static int REPORT_UNIQUEID = 1000, REPORT_NAME = 1001;

        #endregion Ids to String Name on Load

        private static readonly Version SerializerVersion = new Version(0, 1, 0, 0);
        public const string FileExtension = "vsrp";
        /// <summary>
        /// The gzip signature bytes 0x1F then 0x8B, read as a little-endian UInt16.
        /// </summary>
        public const UInt16 GZIP_LEAD_BYTES = 0x8b1f;

        /// <summary>
        /// Limits which types the formatter may create while reading a report.
        /// </summary>
        private sealed class ReportSerializationBinder : SerializationBinder
        {
            /// <summary>
            /// Type.GetType with throwOnError false returns null for a name it cannot resolve, so
            /// unknown and disallowed types both end in the same SerializationException, which
            /// aborts the whole deserialization.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                var type = Type.GetType($"{typeName}, {assemblyName}", false);
                if (type == null || !IsPermittedType(type))
                {
                    throw new SerializationException($"Unexpected type '{typeName}' in result file (.vsrp).");
                }
                return type;
            }

            /// <summary>
            /// Recurses through arrays and generic arguments: List&lt;double[]&gt; passes because
            /// List&lt;&gt; is allowed and double[] reduces to the primitive double, while
            /// Dictionary&lt;string, int&gt; fails because its definition is neither List&lt;&gt;,
            /// Nullable&lt;&gt; nor from the report's assembly.
            /// </summary>
            private static bool IsPermittedType(Type type)
            {
                var reportAssembly = typeof(RuntimeTaskReportSensitivity).Assembly;
                if (type.IsArray)
                {
                    return IsPermittedType(type.GetElementType());
                }
                if (type.IsGenericType)
                {
                    var definition = type.GetGenericTypeDefinition();
                    return (definition == typeof(List<>) || definition == typeof(Nullable<>) ||
                            definition.Assembly == reportAssembly)
                           && type.GetGenericArguments().All(IsPermittedType);
                }
                return type.Assembly == reportAssembly
                       || type.IsPrimitive || type.IsEnum
                       || type == typeof(string) || type == typeof(decimal)
                       || type == typeof(DateTime) || type == typeof(TimeSpan) || type == typeof(Guid);
            }
        }

        #region Compression Helpers

        /// <summary>
        /// Needs at least two bytes, otherwise BitConverter throws; the comparison uses the
        /// machine's byte order.
        /// </summary>
        public static Boolean IsGZipCompressedData(Byte[] data) =>
            BitConverter.ToUInt16(data, 0) == GZIP_LEAD_BYTES;

        #endregion Compression Helpers

        /// <summary>
        /// Disposal runs inner to outer, so the buffer flushes into the gzip stream, which then
        /// writes its trailer to the file; FileMode.Create replaces any existing file.
        /// </summary>
        public static void SaveToFile(RuntimeTaskReportSensitivity report, string filename, bool b)
        {
            using (var fs = new FileStream(filename, FileMode.Create))
            using (var gzipStream = new GZipStream(fs, CompressionMode.Compress))
            using (var bufferedStream = new BufferedStream(gzipStream, 65536))
            {
                //use the binary formatter to serialize the report
                var binaryFormatter = new BinaryFormatter();

                //serialize the report
                var reportSerializer = new RuntimeTaskReportSensitivity.SerializedReport
                {
                    Name = report.Name,
                    Filepath = report.Filepath,
                    UniqueID = report.UniqueID,
                    FieldInfos = report.FieldInfos,
                    ParamInfos = report.ParamInfos,
                    StartTime = report.StartTime,
                    EndTime = report.EndTime,
                    Timestep = report.Timestep,
                    IsRelativeTime = report.IsRelativeTime,
                    TimeStamp = report.TimeStamp,
                    TimeSlices = report.TimeSlices,
                    TimeSliceStrings = report.TimeSliceStrings,
                    CalendarStartTime = report.CalendarStartTime,
                    CalendarEndTime = report.CalendarEndTime,
                    CalendarTimestep = report.CalendarTimestep,
                    SaveStartTime = report.SaveStartTime,
                    SaveEndTime = report.SaveEndTime,
                    SaveTimestep = report.SaveTimestep,
                    SaveTimeStamps = report.SaveTimeStamps,
                    SaveCalendarStartTime = report.SaveCalendarStartTime,
                    SaveCalendarEndTime = report.SaveCalendarEndTime,
                    SaveCalendarTimestep = report.SaveCalendarTimestep,
                    SaveTimeSlices = report.SaveTimeSlices,
                    HasSaveTimes = report.HasSaveTimes
                };
                // The header must be written before any record, since both formatter readers cast
                // the first object to SerializedReport and every later object to Record.
                binaryFormatter.Serialize(bufferedStream, reportSerializer);

                for (int i = 0; i < report.Records.Count; i++)
                {
                    binaryFormatter.Serialize(bufferedStream, report.Records[i]);
                }
            }
        }

        /// <summary>
        /// The layout is chosen from the first bytes alone; a file shorter than two bytes reads as
        /// zeros there and takes the uncompressed path.
        /// </summary>
        public static RuntimeTaskReportSensitivity LoadFromFile(string filename)
        {
            var report = new RuntimeTaskReportSensitivity();

            using (var fs = new FileStream(filename, FileMode.Open))
            {
                if (IsCompressedFileStream(fs))
                {
                    try
                    {
                        // Any exception here, including a binder rejection or a bad cast, sends
                        // the load to the older layout; if that also fails, its exception is the
                        // one the caller receives.
                        LoadNewCompressedData(fs, report);
                    }
                    catch (Exception)
                    {
                        //Attempt to load it as an old file
                        using (var oldFs = new FileStream(filename, FileMode.Open))
                        {
                            // The GZipStream inside LoadNewCompressedData disposes fs as it
                            // unwinds, so a new stream is opened to read again from the first
                            // byte.
                            LoadCompressedData(oldFs, report);
                        }
                    }
                }
                else
                {
                    LoadBinaryData(fs, report);
                }
            }

            return report;
        }

        /// <summary>
        /// Seeks to the start before and after reading so callers always begin at byte 0; a short
        /// read leaves the rest of the buffer at zero.
        /// </summary>
        private static Boolean IsCompressedFileStream(FileStream fs)
        {
            var result = false;

            if (fs.CanSeek)
            { fs.Seek(0, SeekOrigin.Begin); }

            try
            {
                var bytes = new Byte[4];
                fs.Read(bytes, 0, 4);

                if (IsGZipCompressedData(bytes))
                { result = true; }
            }
            finally
            {
                fs.Seek(0, SeekOrigin.Begin);
            }

            return result;
        }

        /// <summary>
        /// Field order in the older layout: version string, id table, the time block chosen by
        /// IsRelativeTime, an int block, parameter infos, field infos, records and a final int
        /// block; each array is prefixed by its Int32 length, and reading a field out of order
        /// would misalign every later one.
        /// </summary>
        private static void LoadCompressedData(FileStream fs, RuntimeTaskReportSensitivity report)
        {
            using (var gzipStream = new GZipStream(fs, CompressionMode.Decompress))
            using (var bufferedStream = new BufferedStream(gzipStream, 65536))
            using (var reader = new BinaryReader(bufferedStream))
            {
                if (string.Compare(reader.ReadString(), SerializerVersion.ToString(), StringComparison.Ordinal) != 0)
                {
                    throw
                        new ApplicationException("Result file (.vsrp) was saved with an earlier software version" +
                                                 " which is incompatible.");
                }

                // Dictionary.Add throws ArgumentException on a repeated id, so a file with
                // duplicate ids fails to load.
                var required_ids = new Dictionary<int, string>();
                int count = reader.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    int id = reader.ReadInt32();
                    string str = reader.ReadString();
                    required_ids.Add(id, str);
                }

                report.Name = required_ids[REPORT_NAME];
                report.UniqueID = required_ids[REPORT_UNIQUEID];
                report.IsRelativeTime = reader.ReadBoolean();

                // Relative-time reports store time points and steps as doubles, while calendar
                // reports store DateTime and TimeSpan values as tick-count strings.
                if (report.IsRelativeTime)
                {
                    report.TimeStamp = ReadDoubleArray(reader);
                    report.Timestep = reader.ReadDouble();
                    report.StartTime = reader.ReadDouble();
                    report.EndTime = reader.ReadDouble();

                    report.SaveTimeStamps = ReadDoubleArray(reader);
                    report.SaveTimestep = reader.ReadDouble();
                    report.SaveStartTime = reader.ReadDouble();
                    report.SaveEndTime = reader.ReadDouble();
                }
                else
                {
                    report.TimeSlices = ReadDatesArray(reader);
                    RuntimeTaskReportSensitivity.SetTimeSlices(report);
                    // Tick counts are stored as decimal text: 864000000000 ticks is one day, since
                    // a tick is 100 nanoseconds; long.Parse throws FormatException on non-numeric
                    // text.
                    report.CalendarTimestep = new TimeSpan(long.Parse(reader.ReadString()));
                    report.CalendarStartTime = new DateTime(long.Parse(reader.ReadString()));
                    report.CalendarEndTime = new DateTime(long.Parse(reader.ReadString()));

                    report.SaveTimeSlices = ReadDatesArray(reader);
                    report.SaveCalendarTimestep = new TimeSpan(long.Parse(reader.ReadString()));
                    report.SaveCalendarStartTime = new DateTime(long.Parse(reader.ReadString()));
                    report.SaveCalendarEndTime = new DateTime(long.Parse(reader.ReadString()));
                }

                report.HasSaveTimes = ReadIntArray(reader);
                //Read the Params
                count = reader.ReadInt32();

                // Each info is four strings in fixed order: entity type, entity name, variable
                // name, display name.
                report.ParamInfos = new RuntimeTaskReportSensitivity.FieldInfo[count];
                for (int i = 0; i < count; i++)
                {
                    report.ParamInfos[i] = new RuntimeTaskReportSensitivity.FieldInfo();
                    report.ParamInfos[i].EntityType = reader.ReadString();
                    report.ParamInfos[i].EntityName = reader.ReadString();
                    report.ParamInfos[i].VariableName = reader.ReadString();
                    report.ParamInfos[i].DisplayName = reader.ReadString();
                }

                //Read the Fields
                count = reader.ReadInt32();

                report.FieldInfos = new RuntimeTaskReportSensitivity.FieldInfo[count];
                for (int i = 0; i < count; i++)
                {
                    report.FieldInfos[i] = new RuntimeTaskReportSensitivity.FieldInfo();
                    report.FieldInfos[i].EntityType = reader.ReadString();
                    report.FieldInfos[i].EntityName = reader.ReadString();
                    report.FieldInfos[i].VariableName = reader.ReadString();
                    report.FieldInfos[i].DisplayName = reader.ReadString();
                }

                //Read the Records
                count = reader.ReadInt32();
                // Each record is an Int32 iteration, a length-prefixed double array of parameter
                // values, then a jagged array of output values.
                report.Records = new List<RuntimeTaskReportSensitivity.Record>(count);
                for (int i = 0; i < count; i++)
                {
                    var iteration = reader.ReadInt32();
                    var parameters = ReadDoubleArray(reader);
                    var values = Read2DDoubleArray(reader);
                    var rec = new RuntimeTaskReportSensitivity.Record
                    {
                        Iteration = iteration,
                        Parameters = parameters,
                        Values = values
                    };
                    report.Records.Add(rec);
                }

                //Read the HasSaveTimes
                count = reader.ReadInt32();

                report.HasSaveTimes = new int[count];
                for (int i = 0; i < count; i++)
                {
                    report.HasSaveTimes[i] = reader.ReadInt32();
                }
            }
        }

        /// <summary>
        /// Empty decompressed data skips the loop and leaves the report at its defaults.
        /// </summary>
        private static void LoadNewCompressedData(FileStream fileStream, RuntimeTaskReportSensitivity report)
        {
            using (var gzipStream = new GZipStream(fileStream, CompressionMode.Decompress))
            using (var bufferedStream = new BufferedStream(gzipStream, 65536))
            {
                //Need to copy the decompressed data to a memory stream
                //To allow the binary formatter to seek
                var ms = new MemoryStream();
                bufferedStream.CopyTo(ms);
                ms.Position = 0;

                //Use the binary formatter to deserialize the report
                var binaryFormatter = new BinaryFormatter { Binder = new ReportSerializationBinder() };


                //Deserialize the report
                var first = true;
                while (ms.Position != ms.Length)
                {
                    if (first)
                    {
                        first = false;
                        // The cast makes a file whose first object is not a SerializedReport throw
                        // InvalidCastException, which LoadFromFile answers by trying the older
                        // layout.
                        var reportSerializer = (RuntimeTaskReportSensitivity.SerializedReport)binaryFormatter.Deserialize(ms);
                        report.Name = reportSerializer.Name;
                        report.UniqueID = reportSerializer.UniqueID;
                        report.Filepath = reportSerializer.Filepath;
                        report.FieldInfos = reportSerializer.FieldInfos;
                        report.ParamInfos = reportSerializer.ParamInfos;
                        report.StartTime = reportSerializer.StartTime;
                        report.EndTime = reportSerializer.EndTime;
                        report.Timestep = reportSerializer.Timestep;
                        report.IsRelativeTime = reportSerializer.IsRelativeTime;
                        report.TimeStamp = reportSerializer.TimeStamp;
                        report.TimeSlices = reportSerializer.TimeSlices;
                        report.TimeSliceStrings = reportSerializer.TimeSliceStrings;
                        report.CalendarStartTime = reportSerializer.CalendarStartTime;
                        report.CalendarEndTime = reportSerializer.CalendarEndTime;
                        report.CalendarTimestep = reportSerializer.CalendarTimestep;
                        report.SaveStartTime = reportSerializer.SaveStartTime;
                        report.SaveEndTime = reportSerializer.SaveEndTime;
                        report.SaveTimestep = reportSerializer.SaveTimestep;
                        report.SaveTimeStamps = reportSerializer.SaveTimeStamps;
                        report.SaveCalendarStartTime = reportSerializer.SaveCalendarStartTime;
                        report.SaveCalendarEndTime = reportSerializer.SaveCalendarEndTime;
                        report.SaveCalendarTimestep = reportSerializer.SaveCalendarTimestep;
                        report.SaveTimeSlices = reportSerializer.SaveTimeSlices;
                        report.HasSaveTimes = reportSerializer.HasSaveTimes;
                        continue;
                    }

                    //Deserialize the record
                    var rec = (RuntimeTaskReportSensitivity.Record)binaryFormatter.Deserialize(ms);
                    // Records are appended in file order, which is the order SaveToFile wrote
                    // them.
                    report.Records.Add(rec);
                }
            }
        }

        /// <summary>
        /// Same header-then-records loop as LoadNewCompressedData but without decompression;
        /// BufferedStream reports the FileStream's Position and Length, which lets the loop stop at
        /// end of file.
        /// </summary>
        private static void LoadBinaryData(FileStream fileStream, RuntimeTaskReportSensitivity report)
        {
            using (var bufferedStream = new BufferedStream(fileStream, 65536))
            {
                //Use the binary formatter to deserialize the report
                var binaryFormatter = new BinaryFormatter { Binder = new ReportSerializationBinder() };

                //Deserialize the report
                var first = true;
                while (bufferedStream.Position != bufferedStream.Length)
                {
                    if (first)
                    {
                        first = false;
                        var reportSerializer = (RuntimeTaskReportSensitivity.SerializedReport) binaryFormatter.Deserialize(bufferedStream);
                        report.Name = reportSerializer.Name;
                        report.UniqueID = reportSerializer.UniqueID;
                        report.Filepath = reportSerializer.Filepath;
                        report.FieldInfos = reportSerializer.FieldInfos;
                        report.ParamInfos = reportSerializer.ParamInfos;
                        report.StartTime = reportSerializer.StartTime;
                        report.EndTime = reportSerializer.EndTime;
                        report.Timestep = reportSerializer.Timestep;
                        report.IsRelativeTime = reportSerializer.IsRelativeTime;
                        report.TimeStamp = reportSerializer.TimeStamp;
                        report.TimeSlices = reportSerializer.TimeSlices;
                        report.TimeSliceStrings = reportSerializer.TimeSliceStrings;
                        report.CalendarStartTime = reportSerializer.CalendarStartTime;
                        report.CalendarEndTime = reportSerializer.CalendarEndTime;
                        report.CalendarTimestep = reportSerializer.CalendarTimestep;
                        report.SaveStartTime = reportSerializer.SaveStartTime;
                        report.SaveEndTime = reportSerializer.SaveEndTime;
                        report.SaveTimestep = reportSerializer.SaveTimestep;
                        report.SaveTimeStamps = reportSerializer.SaveTimeStamps;
                        report.SaveCalendarStartTime = reportSerializer.SaveCalendarStartTime;
                        report.SaveCalendarEndTime = reportSerializer.SaveCalendarEndTime;
                        report.SaveCalendarTimestep = reportSerializer.SaveCalendarTimestep;
                        report.SaveTimeSlices = reportSerializer.SaveTimeSlices;
                        report.HasSaveTimes = reportSerializer.HasSaveTimes;
                        continue;
                    }

                    //Deserialize the record
                    var rec = (RuntimeTaskReportSensitivity.Record) binaryFormatter.Deserialize(bufferedStream);
                    report.Records.Add(rec);
                }
            }
        }

        /// <summary>
        /// An Int32 count followed by that many DateTime tick counts stored as strings; a negative
        /// count makes the array allocation throw OverflowException.
        /// </summary>
        private static DateTime[] ReadDatesArray(this BinaryReader reader)
        {
            int count = reader.ReadInt32();
            var o = new DateTime[count];
            for (int i = 0; i < count; i++)
            {
                o[i] = new DateTime(long.Parse(reader.ReadString()));
            }
            return o;
        }
        /// <summary>
        /// An Int32 count followed by that many 8-byte doubles; a count of zero yields an empty
        /// array.
        /// </summary>
        private static double[] ReadDoubleArray(this BinaryReader reader)
        {
            var  count = reader.ReadInt32();
            var o = new double[count];
            for (int i = 0; i < count; i++)
            {
                o[i] = reader.ReadDouble();
            }
            return o;
        }
        private static int[] ReadIntArray(this BinaryReader reader)
        {
            var count = reader.ReadInt32();
            var o = new int[count];
            for (int i = 0; i < count; i++)
            {
                o[i] = reader.ReadInt32();
            }
            return o;
        }
        /// <summary>
        /// Jagged layout: an Int32 row count, then each row as its own count-prefixed double array,
        /// so rows may differ in length; rows of 3 and 1 values take 4 + (4 + 24) + (4 + 8) = 44
        /// bytes.
        /// </summary>
        private static double[][] Read2DDoubleArray(this BinaryReader reader)
        {
            int count = reader.ReadInt32();
            var o = new double[count][];
            for (int i = 0; i < count; i++)
            {
                o[i] = ReadDoubleArray(reader);
            }
            return o;
        }
    }
}
