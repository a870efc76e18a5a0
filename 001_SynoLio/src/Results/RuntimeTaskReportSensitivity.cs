using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using SynoLio.Sensitivity;

namespace SynoLio.Results
{
    /// <summary>
    /// The report, its records and its metadata all go through BinaryFormatter, so every type
    /// written must stay [Serializable].
    /// </summary>
    [Serializable]
    public class RuntimeTaskReportSensitivity : RuntimeTaskReportBase
    {
        private bool isGzipEnabled;

        #region Serialize Properties

        public FieldInfo[] FieldInfos { get; set; }
        public FieldInfo[] ParamInfos { get; set; }

        //report time
        public double StartTime { get; set; }
        public double EndTime { get; set; }
        public double Timestep { get; set; }

        public bool IsRelativeTime { get; set; }


        public double[] TimeStamp { get; set; } //relative times, in days
        public DateTime[] TimeSlices { get; set; }

        public string[] TimeSliceStrings { get; set; }

        public DateTime CalendarStartTime { get; set; }
        public DateTime CalendarEndTime { get; set; }
        public TimeSpan CalendarTimestep { get; set; }

        //save time (optional)
        public double SaveStartTime { get; set; }
        public double SaveEndTime { get; set; }
        public double SaveTimestep { get; set; }

        public double[] SaveTimeStamps { get; set; }

        public DateTime SaveCalendarStartTime { get; set; }
        public DateTime SaveCalendarEndTime { get; set; }
        public TimeSpan SaveCalendarTimestep { get; set; }
        public DateTime[] SaveTimeSlices { get; set; }
        public int[] HasSaveTimes { get; set; }
        /// <summary>
        /// Relative time counts every stamp. Calendar time counts one fewer than the slices, e.g. 5
        /// slices give 4.
        /// </summary>
        public int TimeCount => TimeStamp != null ? TimeStamp.Length : TimeSlices.Length - 1;
        
        #endregion

        /// <summary>
        /// Records are written straight to this stream, or to CompressionStream when compression is
        /// on. CreateOutputFile must run before any write.
        /// </summary>
        public FileStream OutputFile { get; set; }
        public GZipStream CompressionStream { get; set; }
        public List<Record> Records = new List<Record>();
        public BinaryFormatter BiFormatter = new BinaryFormatter();
        public string BinaryFilePath { get; set; }
        public Dictionary<string, SensitivityEntityType> SensitivityEntityTypes { get; set; }

        /// <summary>
        /// A convenient way to initialize the property lists from everything we have already at the beginning of a report.
        /// </summary>
        /// <param name="saveListParameters"></param>
        public void InitParams(SensitivityParameterInfo[] parameters, SensitivitySaveListInfo[] saveListParameters)
        {
            ParamInfos = new FieldInfo[parameters.Length];
            for (var i = 0; i < ParamInfos.Length; i++)
            {
                var paramInfo = parameters[i];
                ParamInfos[i] = new FieldInfo
                {
                    EntityType = paramInfo.EntityType,
                    EntityName = paramInfo.EntityKey,
                    VariableName = paramInfo.VariableName,
                    DisplayName = paramInfo.DisplayName,
                };
            }
            FieldInfos = new FieldInfo[saveListParameters.Length];
            for (var i = 0; i < saveListParameters.Length; i++)
            {
                var saveListInfo = saveListParameters[i];
                FieldInfos[i] = new FieldInfo
                {
                    EntityType = saveListInfo.EntityType,
                    EntityName = saveListInfo.EntityKey,
                    VariableName = saveListInfo.VariableName,
                    DisplayName = saveListInfo.DisplayName,
                };
            }

        }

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

        /// <summary>
        /// Add a single report in this sensitivity
        /// </summary>
        /// <param name="name"></param>
        /// <param name="filePath"></param>
        /// <param name="uniqueID"></param>
        /// <param name="fieldInfos"></param>
        /// <param name="paramInfos"></param>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <param name="timeStep"></param>
        /// <param name="timeStamp"></param>
        /// <param name="calendarStartTime"></param>
        /// <param name="calendarEndTime"></param>
        /// <param name="calendarTimestep"></param>
        public void AddReportMetaDataToBinaryFile(string name, string filePath, string uniqueID, FieldInfo[] fieldInfos, FieldInfo[] paramInfos,
            double startTime, double endTime, double timeStep, bool isRelativeTime, double[] timeStamp, DateTime[] timeSlices, string[] timeSliceStrings,
            DateTime calendarStartTime, DateTime calendarEndTime, TimeSpan calendarTimestep, 
            double saveStartTime, double saveEndTime, double saveTimestep, double[] saveTimeStamps, DateTime saveCalendarStartTime,
            DateTime saveCalendarEndTime, TimeSpan saveCalendarTimestep, DateTime[] saveTimeSlices, int[] hasSaveTimes)
        {
            // The metadata is one serialized object in the same stream as the records, so it must
            // be written before the first record.
            var report = new SerializedReport
            {
                Name = name,
                Filepath = filePath,
                UniqueID = uniqueID,
                FieldInfos = fieldInfos,
                ParamInfos = paramInfos,
                StartTime = startTime,
                EndTime = endTime,
                Timestep = timeStep,
                IsRelativeTime = isRelativeTime,
                TimeStamp = timeStamp,
                TimeSlices = timeSlices,
                TimeSliceStrings = timeSliceStrings,
                CalendarStartTime = calendarStartTime,
                CalendarEndTime = calendarEndTime,
                CalendarTimestep = calendarTimestep,

                SaveStartTime = saveStartTime,
                SaveEndTime = saveEndTime,
                SaveTimestep = saveTimestep,
                SaveTimeStamps = saveTimeStamps,
                SaveCalendarStartTime = saveCalendarStartTime,
                SaveCalendarEndTime = saveCalendarEndTime,
                SaveCalendarTimestep = saveCalendarTimestep,
                SaveTimeSlices = saveTimeSlices,
                HasSaveTimes = hasSaveTimes
            };
            if (isGzipEnabled)
                BiFormatter.Serialize(CompressionStream, report);
            else
                BiFormatter.Serialize(OutputFile, report);
        }

        /// <summary>
        /// Initialize all the files
        /// </summary>
        /// <param name="filePath"></param>
        public void CreateOutputFile(string filePath)
        {
            // Append creates the file when it is missing and adds to the end when it exists, so a
            // reused path keeps older content in front.
            OutputFile = new FileStream(filePath, FileMode.Append);
            if (isGzipEnabled)
                CompressionStream = new GZipStream(OutputFile, CompressionLevel.Optimal);
            
        }

        /// <summary>
        /// Close all output files
        /// </summary>
        public void CloseOutputFile()
        {
            // Closing the GZipStream also closes the FileStream under it and writes out the
            // compressed tail.
            if (isGzipEnabled)
            {
                CompressionStream.Close();
                CompressionStream.Dispose();
            }
            else
            {
                // Flush(true) also asks the OS to write its buffers to disk before the close.
                OutputFile.Flush(true);
                OutputFile.Close();
                OutputFile.Dispose();
            }
        }

        /// <summary>
        /// One writer per entity type key. They stay open across iterations and are released by
        /// CloseTidyCsvWriters.
        /// </summary>
        public Dictionary<string, StreamWriter> TidyCsvStreamWriters = new Dictionary<string, StreamWriter>();
        /// <summary>
        /// Writes one CSV row per entity and save time for every entity type. Iteration 1 opens the
        /// files and writes headers, so it must come first and only once, or Add throws on the
        /// duplicate key.
        /// </summary>
        public void AddDataToTidyCsvFiles(Dictionary<string, SensitivityEntityType> entityTypes, string filePath, int iteration)
        {
            foreach (var stEntry in entityTypes)
            {
                // Relative time is chosen by whether TimeStamp is set. The rows then use the save
                // stamps, or the save slices for calendar time.
                var isRelativeTime = TimeStamp != null;
                var count = isRelativeTime ? SaveTimeStamps.Length : SaveTimeSlices.Length;
                if (iteration == 1)
                {
                    const string ext = ".csv";
                    var fileName = Path.GetFileNameWithoutExtension(filePath);
                    var directory = Path.GetDirectoryName(filePath);
                    var uniquePrefix = DateTime.Now.ToString("yyyyMMddHHmmssfff");
                    var fileLoc = Path.Combine(directory, fileName + "_" + stEntry.Key + ext);
                    const bool append = true;
                    const int bufferSize = 65536;//64k, all file writing is going to have at least this length buffer (unless specified)
                    // If "run_Soldiers.csv" exists, the next try is
                    // "run_<timestamp>_Soldiers.csv", then with one more underscore, until the
                    // name is free.
                    while(File.Exists(fileLoc)) //make sure what we are opening does not exist, in case of multiple running tasks. (should be enough to be unique with current year's DateTimeValue)
                    {
                        uniquePrefix += "_";
                        fileLoc = Path.Combine(directory, fileName + "_" + uniquePrefix + stEntry.Key + ext);
                    }
                    var sw = new StreamWriter(fileLoc, append, Encoding.UTF8, bufferSize);
                    TidyCsvStreamWriters.Add(stEntry.Key, sw); // save this stream for running sensitivity with large amounts of iterations
                    // Each file starts with a "#type#" line, then a header line: Run, DateTime,
                    // Entity ID, the parameters, then the fields.
                    sw.WriteLine("#" + SynoLio.Naming.VarNameNormalizer.DenormalizeEntityTypeName(stEntry.Key) + "#");
                    sw.Write("Run,DateTime,Entity ID");
                    foreach (var param in stEntry.Value.Parameters)
                    {
                        sw.Write("," + param);
                    }
                    foreach (var field in stEntry.Value.Fields)
                    {
                        sw.Write("," + field);
                    }
                    sw.Write("\r\n");
                }

                // A type whose writer was never opened in iteration 1 is skipped.
                TidyCsvStreamWriters.TryGetValue(stEntry.Key, out var tidyCsvWriter);
                if (tidyCsvWriter != null)
                {
                    foreach (var entity in stEntry.Value.Entities)
                    {
                        // Every row repeats the run number, the time and the entity's parameter
                        // values. Field i is the value at save time i.
                        for (var i = 0; i < count; i++)
                        {
                            // A failing row is logged to the console and the loop goes on to the
                            // next row instead of stopping the run.
                            try
                            {
                                if (isRelativeTime)
                                    tidyCsvWriter.Write($"{iteration},{SaveTimeStamps[i]},{entity.Key}");
                                else
                                    tidyCsvWriter.Write($"{iteration},{SaveTimeSlices[i]},{entity.Key}");
                                foreach (var param in stEntry.Value.Parameters)
                                {
                                    try
                                    {

                                        // Parameters the entity lacks still get a column, so the
                                        // row keeps the header's width.
                                        if (!entity.Value.Parameters.TryGetValue(param, out var p))
                                            //just write NaN if no parameter exists for this type.
                                            p = double.NaN;
                                        tidyCsvWriter.Write("," + p);
                                    }
                                    catch (Exception e)
                                    {
                                        Console.WriteLine(e);
                                    }

                                }

                                foreach (var field in entity.Value.Fields)
                                {
                                    tidyCsvWriter.Write("," + field.Value[i]);
                                }

                                tidyCsvWriter.Write("\r\n");

                            }
                            catch (Exception e)
                            {
                                Console.WriteLine(e);
                            }
                        }
                    }
                    // Flushed after every iteration so finished runs are on disk even if a later
                    // run fails.
                    tidyCsvWriter.Flush();
                }
            }
        }

        public void CloseTidyCsvWriters()
        {
            foreach (var writer in TidyCsvStreamWriters)
            {
                writer.Value.Flush();
                writer.Value.Close();
                writer.Value.Dispose();
            }
        }

        /// <summary>
        /// Fills TimeSliceStrings only when TimeSlices is set. Invariant culture keeps the text the
        /// same on any machine locale.
        /// </summary>
        public static void SetTimeSlices(RuntimeTaskReportSensitivity report)
        {
            if (report.TimeSlices != null)
            {
                var count = report.TimeSlices.Length;
                report.TimeSliceStrings = new string[count];
                for (var i = 0; i < count; i++)
                {
                    report.TimeSliceStrings[i] = report.TimeSlices[i].ToString(CultureInfo.InvariantCulture);
                }
            }
        }

        [Serializable]
        public class Record
        {
            public int Iteration { get; set; }
            public double[][] Values { get; set; }
            public double[] Parameters;
            public int NoiseSeed { get; set; }
            public int SensitivitySeed { get; set; }
        }

        [Serializable]
        public class SerializedReport
        {
            /// <summary>
            /// Only this assembly can build one. Deserialization needs no constructor.
            /// </summary>
            internal SerializedReport()
            {
            }

            public string Name { get; set; }
            public string Filepath { get; set; }
            public string UniqueID { get; set; }
            public FieldInfo[] FieldInfos { get; set; }
            public FieldInfo[] ParamInfos { get; set; }

            public double StartTime { get; set; }
            public double EndTime { get; set; }
            public double Timestep { get; set; }

            public bool IsRelativeTime { get; set; }
            public double[] TimeStamp { get; set; }
            public DateTime[] TimeSlices { get; set; }

            public string[] TimeSliceStrings { get; set; }

            public DateTime CalendarStartTime { get; set; }
            public DateTime CalendarEndTime { get; set; }
            public TimeSpan CalendarTimestep { get; set; }

            public double SaveStartTime { get; set; }
            public double SaveEndTime { get; set; }
            public double SaveTimestep { get; set; }

            public double[] SaveTimeStamps { get; set; }

            public DateTime SaveCalendarStartTime { get; set; }
            public DateTime SaveCalendarEndTime { get; set; }
            public TimeSpan SaveCalendarTimestep { get; set; }
            public DateTime[] SaveTimeSlices { get; set; }
            public int[] HasSaveTimes { get; set; }
            public int TimeCount => TimeStamp != null ? TimeStamp.Length : TimeSlices.Length - 1;
            
        }

        [Serializable]
        public class FieldInfo
        {
            public string EntityType;
            public string EntityName;
            public string VariableName;
            public string DisplayName;
            /// <summary>
            /// This also permanently trims DisplayName to the part before the first '.'. For
            /// example, "Soldiers.Count" becomes "Soldiers", which all three formatters share.
            /// </summary>
            public string GetFullFieldTextMultiline()
            {
                if (DisplayName != null && DisplayName.Contains("."))
                {
                    var s = DisplayName.Split('.');
                    DisplayName = s[0];
                }

                return SynoLio.Naming.VarNameNormalizer.DenormalizeEntityTypeName(DisplayName) + "\r\n" + VariableName;
            }
            public string GetFullFieldTextHTML()
            {
                if (DisplayName != null && DisplayName.Contains("."))
                {
                    var s = DisplayName.Split('.');
                    DisplayName = s[0];
                }
                return SynoLio.Naming.VarNameNormalizer.DenormalizeEntityTypeName(DisplayName) + "<br>" + VariableName;
            }
            public string GetFullFieldTextSingleLine()
            {
                if (DisplayName != null && DisplayName.Contains("."))
                {
                    var s = DisplayName.Split('.');
                    DisplayName = s[0];
                }
                return SynoLio.Naming.VarNameNormalizer.DenormalizeEntityTypeName(DisplayName).Replace('\r', ' ').Replace('\n', ' ') + "." + VariableName;
            }
        }
    }
}
