using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using SynoLio;
using SynoLio.Naming;
using SynoLio.Sensitivity;

namespace SynoLio.Results
{
    /// <summary>
    /// Report objects serialize us and store the results of a model runtime task
    /// </summary>
    [Serializable]
    public partial class RuntimeTaskReportSensitivity : RuntimeTaskReportBase
    {

        /// <summary>
        /// Records stay in the order they were added. SaveToFile writes them in that order, and the
        /// loaders add them back in file order.
        /// </summary>
        public List<Record> Records = new List<Record>();

        /// <summary>
        /// Chooses between CompressionStream and OutputFile in CreateOutputFile, the two binary
        /// writers and CloseOutputFile. It must not change between CreateOutputFile and
        /// CloseOutputFile, because CompressionStream only exists when this was true at creation.
        /// </summary>
        private bool isGzipEnabled;

        /// <summary>
        /// A record represents a serialized model run given some inputs.
        /// </summary>
        [Serializable]
        public class Record
        {
            /// <summary>
            /// Output model save list results.
            /// Double dimension array.
            /// First dim is the save list fields, the second dim is indexed by save times.
            /// </summary>
            public double[][] Values { get; set; }

            /// <summary>
            /// Input parameter distribution values used for this run.
            /// </summary>
            public double[] Parameters;

            /// <summary>
            /// DB row id.
            /// </summary>
            public int Iteration { get; set; }

            /// <summary>
            /// Distribution Var[j] bootstrap seed.
            /// </summary>
            public int NoiseSeed { get; set; }

            /// <summary>
            /// Distribution expansion seed.
            /// </summary>
            public int SensitivitySeed { get; set; }

            /// <inheritdoc />
            public override bool Equals(object obj)
            {
                // Equality stays reference equality. Two records with the same iteration, seeds
                // and values are equal only when they are the same object.
                return base.Equals(obj);
            }
        }

        /// <summary>
        /// Metadata that describes the serialized model runs.  Such as what are the inputs, and how were the outputs ordered.
        /// </summary>
        [Serializable]
        public class SerializedReport
        {
            /// <summary>
            /// Only this assembly can create metadata objects. BinaryFormatter builds
            /// [Serializable] objects without calling a constructor, so loading does not depend on
            /// this one.
            /// </summary>
            internal SerializedReport()
            {
            }

            /// <summary>
            /// The name of associated db file.
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            /// If set, the report binary is saved as file (e.g. 'some dir/dbName.vsrp')
            /// </summary>
            public string Filepath { get; set; }

            /// <summary>
            /// vmindex table index
            /// </summary>
            public string UniqueID { get; set; }

            /// <summary>
            /// Each save-list field is '['EntityType]_'[EntityName]'.'[VariableName]'.Elements'["#"_'[Element]]' (Element is optional)
            /// </summary>
            public FieldInfo[] FieldInfos { get; set; }

            /// <summary>
            /// Each parameter field is '['EntityType]_'[EntityName]'.'[VariableName]'.Elements'["#"_'[Element]]' (Element is optional)
            /// </summary>
            public FieldInfo[] ParamInfos { get; set; }

            /// <summary>
            /// Start time of sensitivity loop (not save).
            /// </summary>
            public double StartTime { get; set; }

            /// <summary>
            /// End time of sensitivity loop (not save).
            /// </summary>
            public double EndTime { get; set; }

            /// <summary>
            /// Timestep of sensitivity loop (not save).
            /// </summary>
            public double Timestep { get; set; }

            /// <summary>
            /// If true, results (DateTimes) are derived from spinUp and timesteps.
            /// </summary>
            public bool IsRelativeTime { get; set; }

            /// <summary>
            /// Unique time points (double) on which this report is based (not save time).
            /// Saved only if IsRelativeTime==true
            /// </summary>
            public double[] TimeStamp { get; set; }

            /// <summary>
            /// Unique time points (DateTime) on which this report is based (not save time).
            /// Saved only if IsRelativeTime==false
            /// </summary>
            public DateTime[] TimeSlices { get; set; }

            /// <summary>
            /// Printout date strings representing the TimeSlices
            /// </summary>
            public string[] TimeSliceStrings { get; set; }

            /// <summary>
            /// Calendar time offset between spin-up context start and save start...
            /// </summary>
            public DateTime CalendarStartTime { get; set; }

            /// <summary>
            /// Calendar time synonymous with spin-up context end..
            /// </summary>
            public DateTime CalendarEndTime { get; set; }

            /// <summary>
            /// Duration of spin-up context time .e.g. 1 day.
            /// </summary>
            public TimeSpan CalendarTimestep { get; set; }

            /// <summary>
            /// Start time of save list saving loop.
            /// </summary>
            public double SaveStartTime { get; set; }

            /// <summary>
            /// End time of save list saving loop.
            /// </summary>
            public double SaveEndTime { get; set; }

            /// <summary>
            /// Save timestep loop increment.
            /// </summary>
            public double SaveTimestep { get; set; }

            /// <summary>
            /// Unique time points (double) on which this report is saving.
            /// Saved only if IsRelativeTime==true
            /// </summary>
            public double[] SaveTimeStamps { get; set; }

            /// <summary>
            /// Calendar time synonymous with save start...
            /// </summary>
            public DateTime SaveCalendarStartTime { get; set; }

            /// <summary>
            /// Calendar time synonymous with save end..
            /// </summary>
            public DateTime SaveCalendarEndTime { get; set; }

            /// <summary>
            /// Duration of save time .e.g. 1 day.
            /// </summary>
            public TimeSpan SaveCalendarTimestep { get; set; }

            /// <summary>
            /// Unique time points (DateTime) on which this report is saving.
            /// Saved only if IsRelativeTime==false
            /// </summary>
            public DateTime[] SaveTimeSlices { get; set; }

            /// <summary>
            /// When SensitivitySave.SaveList.IsSingular == false we can have multiple saves for sinlge time. We want to know when there is no data.
            /// </summary>
            public int[] HasSaveTimes { get; set; }

            /// <summary>
            /// Number of save times.
            /// </summary>
            public int TimeCount
            {
                // `??` binds looser than `-`, so this is TimeStamp.Length when TimeStamp is set
                // and TimeSlices.Length - 1 otherwise. For example, 5 stamps give 5 and 5 slices
                // give 4. One of the two arrays must be set.
                get { return TimeStamp?.Length ?? TimeSlices.Length - 1; }
            }

        }

        /// <summary>
        /// Element of FieldInfos array (property).  
        /// </summary>
        [Serializable]
        public class FieldInfo
        {
            /// <summary>
            /// IModelEntity.GetEntityType()
            /// </summary>
            public string EntityType;

            /// <summary>
            /// IModelEntity.GetKeyValue()
            /// </summary>
            public string EntityName;

            /// <summary>
            /// IModelEntity.VarName
            /// </summary>
            public string VariableName;

            /// <summary>
            /// IModelEntity.VarName, and if an array element, "."+N+"-th"
            /// </summary>
            public string DisplayName;

            /// <summary>
            /// Cuts DisplayName in place at its first '.', so "Depth.2-th" becomes "Depth" for this
            /// call and for every later read of the field. The result is the denormalized name,
            /// CRLF, then VariableName.
            /// </summary>
            public string GetFullFieldTextMultiline()
            {
                if (DisplayName != null && DisplayName.Contains("."))
                {
                    string[] toks = DisplayName.Split('.');
                    DisplayName = toks[0];
                }

                return VarNameNormalizer.DenormalizeEntityTypeName(DisplayName) + "\r\n" + VariableName;
            }

            /// <summary>
            /// Trims DisplayName in place as GetFullFieldTextMultiline does, then joins the two
            /// parts with an HTML line break.
            /// </summary>
            public string GetFullFieldTextHTML()
            {
                if (DisplayName != null && DisplayName.Contains("."))
                {
                    string[] toks = DisplayName.Split('.');
                    DisplayName = toks[0];
                }

                return VarNameNormalizer.DenormalizeEntityTypeName(DisplayName) + "<br>" + VariableName;
            }

            /// <summary>
            /// Trims DisplayName in place as GetFullFieldTextMultiline does, then gives the
            /// denormalized name, a dot and VariableName on one line.
            /// </summary>
            public string GetFullFieldTextSingleLine()
            {
                if (DisplayName != null && DisplayName.Contains("."))
                {
                    string[] toks = DisplayName.Split('.');
                    DisplayName = toks[0];
                }

                return VarNameNormalizer.DenormalizeEntityTypeName(DisplayName) + "." + VariableName;
            }
        }

        /// <summary>
        /// Save-list fields.
        /// </summary>
        public FieldInfo[] FieldInfos { get; set; }

        /// <summary>
        /// Parameter fields.
        /// </summary>
        public FieldInfo[] ParamInfos { get; set; }

        /// <summary>
        /// Start time of sensitivity loop (not save).
        /// </summary>
        public double StartTime { get; set; }

        /// <summary>
        /// End time of sensitivity loop (not save).
        /// </summary>
        public double EndTime { get; set; }

        /// <summary>
        /// Timestep of sensitivity loop (not save).
        /// </summary>
        public double Timestep { get; set; }

        /// <summary>
        /// If true, results (DateTimes) are derived from spinUp and timesteps.
        /// </summary>
        public bool IsRelativeTime { get; set; }

        /// <summary>
        /// Unique time points (double) on which this report is based (not save time).
        /// </summary>
        public double[] TimeStamp { get; set; }

        /// <summary>
        /// Unique time points (DateTime) on which this report is based (not save time).
        /// </summary>
        public DateTime[] TimeSlices { get; set; }

        /// <summary>
        /// Printout date strings representing the TimeSlices
        /// </summary>
        public string[] TimeSliceStrings { get; set; }

        /// <summary>
        /// Calendar start time of the spin-up context.
        /// </summary>
        public DateTime CalendarStartTime { get; set; }

        /// <summary>
        /// Calendar end time of the spin-up context.
        /// </summary>
        public DateTime CalendarEndTime { get; set; }

        /// <summary>
        /// Calendar timestep of the spin-up context.
        /// </summary>
        public TimeSpan CalendarTimestep { get; set; }

        /// <summary>
        /// Start time of save list saving loop.
        /// </summary>
        public double SaveStartTime { get; set; }

        /// <summary>
        /// End time of save list saving loop.
        /// </summary>
        public double SaveEndTime { get; set; }

        /// <summary>
        /// Save timestep loop increment.
        /// </summary>
        public double SaveTimestep { get; set; }

        /// <summary>
        /// Unique time points (double) on which this report is saving.
        /// </summary>
        public double[] SaveTimeStamps { get; set; }

        /// <summary>
        /// Calendar time synonymous with save start.
        /// </summary>
        public DateTime SaveCalendarStartTime { get; set; }

        /// <summary>
        /// Calendar time synonymous with save end.
        /// </summary>
        public DateTime SaveCalendarEndTime { get; set; }

        /// <summary>
        /// Duration of save time .e.g. 1 day.
        /// </summary>
        public TimeSpan SaveCalendarTimestep { get; set; }

        /// <summary>
        /// Unique time points (DateTime) on which this report is saving.
        /// </summary>
        public DateTime[] SaveTimeSlices { get; set; }

        /// <summary>
        /// Marks the save times that hold data.
        /// </summary>
        public int[] HasSaveTimes { get; set; }

        /// <summary>
        /// Number of save times.
        /// </summary>
        public int TimeCount
        {
            // Same rule as SerializedReport.TimeCount: TimeStamp.Length when set, otherwise
            // TimeSlices.Length - 1.
            get { return TimeStamp?.Length ?? TimeSlices.Length - 1; }
        }

        /// <summary>
        /// Output file for the save-to-file save.
        /// </summary>
        public FileStream OutputFile { get; set; }

        /// <summary>
        /// Created over OutputFile by CreateOutputFile only when gzip is on. It was opened with
        /// leaveOpen false, so closing it also closes OutputFile.
        /// </summary>
        public GZipStream CompressionStream { get; set; }

        public string BinaryFilePath { get; set; }

        /// <summary>
        /// Shared by both binary writers, so the metadata and the records go through one formatter
        /// onto the same stream.
        /// </summary>
        public BinaryFormatter BiFormatter = new BinaryFormatter();

        /// <summary>
        /// When saving a Tidy csv, we open a file stream pre entity. Key is entity type. This is where we store them.
        /// </summary>
        public Dictionary<string, StreamWriter> TidyCsvStreamWriters = new Dictionary<string, StreamWriter>();

        /// <summary>
        /// Set from save-list fields. Key: save-list field.
        /// </summary>
        public Dictionary<string, SensitivityEntityType> SensitivityEntityTypes
        {
            get;
            set;
        }

        /// <summary>
        /// Per runtime.  Set from params and save-list fields.
        /// </summary>
        public void InitParams(SensitivityParameterInfo[] parameters, SensitivitySaveListInfo[] saveListParameters)
        {
            //Save parameters.
            this.ParamInfos = new FieldInfo[parameters.Length];
            // Index i here matches parameters[i]. The order is kept so that position-based
            // parameter values line up with these infos.
            for (var i = 0; i < this.ParamInfos.Length; i++)
            {
                var param = parameters[i];
                this.ParamInfos[i] = new FieldInfo { EntityType = param.EntityType, EntityName = param.EntityKey, VariableName = param.VariableName, DisplayName = param.DisplayName };
            }

            // FieldInfos follow the save-list order, which is the first dimension of
            // Record.Values.
            this.FieldInfos = new FieldInfo[saveListParameters.Length];
            for (int i = 0; i < saveListParameters.Length; i++)
            {
                var info = saveListParameters[i];
                this.FieldInfos[i] = new FieldInfo { EntityType = info.EntityType, EntityName = info.EntityKey, VariableName = info.VariableName, DisplayName = info.DisplayName };
            }
        }

        /// <summary>
        /// Create a new model run.
        /// </summary>
        public void CreateNewRecord(int iteration, double[] parameters, double[][] values, int noiseSeed, int sensSeed)
        {
            // The arrays are stored by reference, not copied, so later changes made by the caller
            // show in the record.
            var record = new Record
            {
                Iteration = iteration,
                Parameters = parameters,
                Values = values,
                NoiseSeed = noiseSeed,
                SensitivitySeed = sensSeed,
            };
            this.Records.Add(record);
        }

        /// <summary>
        /// Appends one record to the binary file; the seeds are not written here and stay 0. Must
        /// come after AddReportMetaDataToBinaryFile, because the loaders read the first object as
        /// SerializedReport and every later one as Record.
        /// </summary>
        public void AddRecordToBinaryFile(int iteration, double[] parameters, double[][] values)
        {
            var record = new Record
            {
                Iteration = iteration,
                Parameters = parameters,
                Values = values,
            };
            if (isGzipEnabled)
            {
                BiFormatter.Serialize(CompressionStream, record);
            }
            else
            {
                BiFormatter.Serialize(OutputFile, record);
            }
        }

        /// <summary>
        /// Call exactly once after CreateOutputFile and before any AddRecordToBinaryFile, so the
        /// metadata is the first object in the stream.
        /// </summary>
        public void AddReportMetaDataToBinaryFile(
            string name,
            string filePath,
            string uniqueID,
            FieldInfo[] fieldInfos,
            FieldInfo[] paramInfos,
            double startTime,
            double endTime,
            double timeStep,
            bool isRelativeTime,
            double[] timeStamp,
            DateTime[] timeSlices,
            string[] timeSliceStrings,
            DateTime calendarStartTime,
            DateTime calendarEndTime,
            TimeSpan calendarTimestep,
            double saveStartTime,
            double saveEndTime,
            double saveTimestep,
            double[] saveTimeStamps,
            DateTime saveCalendarStartTime,
            DateTime saveCalendarEndTime,
            TimeSpan saveCalendarTimestep,
            DateTime[] saveTimeSlices,
            int[] hasSaveTimes)
        {
            var serReport = new SerializedReport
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
            {
                BiFormatter.Serialize(CompressionStream, serReport);
            }
            else
            {
                BiFormatter.Serialize(OutputFile, serReport);
            }
        }

        /// <summary>
        /// Create the final output file and initialize it for writing.
        /// </summary>
        /// <param name="filePath">The ultimate output file name.</param>
        public void CreateOutputFile(string filePath)
        {
            // Create replaces any earlier file at this path, so the file holds this report only.
            OutputFile = new FileStream(filePath, FileMode.Create);
            if (isGzipEnabled)
            {
                // The gzip trailer is written only when this stream is closed.
                CompressionStream = new GZipStream(OutputFile, CompressionLevel.Optimal, false);
            }
        }

        /// <summary>
        /// Close the output file.
        /// </summary>
        public void CloseOutputFile()
        {
            // In the gzip branch only the GZipStream is closed. That writes the compressed tail
            // and closes OutputFile with it.
            if (isGzipEnabled)
            {
                CompressionStream.Close();
                CompressionStream.Dispose();
            }
            else
            {
                // Flush(true) pushes buffered bytes through to the disk before the handle is
                // closed.
                OutputFile.Flush(true);
                OutputFile.Close();
                OutputFile.Dispose();
            }
        }

        /// <summary>
        /// Save a run to a Tidy CSV file.
        /// </summary>
        /// <param name="entityTypes">Entity types with their runs.</param>
        /// <param name="filePath">Output file name (without extension).</param>
        /// <param name="iteration">With variance 1, iteration == runs/records index.</param>
        public void AddDataToTidyCsvFiles(
            Dictionary<string, SensitivityEntityType> entityTypes, // = report.SensitivityEntityTypes
            string filePath, int iteration)
        {
            // One CSV per key of entityTypes; each call adds the rows of one run to every file.
            foreach (KeyValuePair<string, SensitivityEntityType> kv in entityTypes)
            {
                // hasTimeSeries follows TimeStamp, but the row count comes from SaveTimeStamps or
                // SaveTimeSlices, so the matching save array must be set alongside it.
                bool hasTimeSeries = this.TimeStamp != null;
                int saveTimeCount = hasTimeSeries ? this.SaveTimeStamps.Length : this.SaveTimeSlices.Length;
                /* Where iteration==1 we need a header line with entity names once. */
                StreamWriter sw;
                // Iteration 1 starts each file: any old file is deleted, and a writer is opened
                // and kept in TidyCsvStreamWriters. Later iterations only look the writer up, and
                // without an earlier iteration 1 call nothing is written for that key. Iteration 1
                // may come only once per key, because Dictionary.Add rejects a key that is already
                // present.
                if (iteration == 1)
                {
                    // Only on 1st iteration: Create file and add header.
                    string ext = ".csv";
                    string fileNameWoExt = Path.GetFileNameWithoutExtension(filePath);
                    // For example, filePath "out/Run.ved" with key "MGT_Event" gives
                    // "out/Run_MGT_Event.csv"; the extension of filePath is dropped.
                    string newFilePath = Path.Combine(Path.GetDirectoryName(filePath), fileNameWoExt + "_" + kv.Key + ext);
                    if (File.Exists(newFilePath))
                    {
                        File.Delete(newFilePath);
                    }
                    // Opened for append, but the file was just deleted, so it starts empty.
                    sw = new StreamWriter(newFilePath, true, Encoding.UTF8, bufferSize: 65536) /* 64 KB */ ;
                    this.TidyCsvStreamWriters.Add(kv.Key, sw);

                    // The first line names the entity type between '#' marks; the column header
                    // follows on the second line.
                    sw.WriteLine("#" + VarNameNormalizer.DenormalizeEntityTypeName(kv.Key) + "#");
                    sw.Write("Run,DateTime,Entity ID");
                    // Parameter columns come before field columns, and the data rows below write
                    // them in the same order.
                    foreach (string item in kv.Value.Parameters)
                    {
                        sw.Write("," + item); // Header Col, e.g. CO2_Value
                    }
                    foreach (string item in kv.Value.Fields)
                    {
                        sw.Write("," + item); // Header Col, e.g. CO2_Value
                    }
                    sw.Write("\r\n");

                }

                // One file per entityType (because a CSV file has 1 entityType only)...
                // Expect open StreamWriter...
                this.TidyCsvStreamWriters.TryGetValue(kv.Key, out sw);
                if (sw != null)
                {
                    foreach (var dData in kv.Value.Entities)
                    {
                        // One row per entity and save time; for example, 3 entities and 4 save
                        // times give 12 rows per run.
                        for (var ti = 0; ti < saveTimeCount; ti++)
                            // Each save time... maybe multiple ones...
                        {
                            // A failure in a row is written to the console, and the loop goes on
                            // with the next save time.
                            try
                            {
                                if (hasTimeSeries)
                                {
                                    sw.Write(iteration + "," + this.SaveTimeStamps[ti] + "," + dData.Key);
                                }
                                else
                                {
                                    sw.Write(iteration + "," + this.SaveTimeSlices[ti] + "," + dData.Key);
                                }


                                foreach (var param in kv.Value.Parameters)
                                {
                                    try
                                    {
                                        // A parameter missing for this entity is written as NaN so
                                        // the later columns stay under their headers.
                                        if (!dData.Value.Parameters.TryGetValue(param, out double result))
                                        {
                                            result = double.NaN;
                                        }

                                        sw.Write("," + result);
                                    }
                                    catch (Exception e)
                                    {
                                        Console.WriteLine(e);
                                    }
                                }

                                // Values follow the enumeration order of this entity's Fields
                                // dictionary, which has to match the header order taken from
                                // kv.Value.Fields. Each array needs at least saveTimeCount
                                // entries.
                                foreach (KeyValuePair<string, double[]> dataLine in dData.Value.Fields)
                                {
                                    sw.Write("," + dataLine.Value[ti]);
                                }

                                sw.Write("\r\n");
                            }
                            catch (Exception e)
                            {
                                Console.WriteLine(e);
                            }
                        }
                    }

                    // Flushed after every run, so finished runs reach the file before
                    // CloseTidyCsvWriters is called.
                    sw.Flush();
                }
            }
        }

        /// <summary>
        /// Close all entityType owned TidyCsvStreamWriters
        /// </summary>
        public void CloseTidyCsvWriters()
        {
            foreach (KeyValuePair<string, StreamWriter> kv in this.TidyCsvStreamWriters)
            {
                kv.Value.Flush();
                kv.Value.Close();
                kv.Value.Dispose();
            }
        }

        /// <summary>
        /// Need string version of TimeSlices so we don't print redundant time.
        /// </summary>
        public static void SetTimeSlices(RuntimeTaskReportSensitivity report)
        {
            // When TimeSlices is null, TimeSliceStrings is left as it was.
            if (report.TimeSlices != null)
            {
                var numTimes = report.TimeSlices.Length;
                report.TimeSliceStrings = new string[numTimes];
                for (int i = 0; i < numTimes; i++)
                {
                    // Invariant culture gives the same text whatever the machine's regional
                    // settings. Entry i matches TimeSlices[i].
                    report.TimeSliceStrings[i] = report.TimeSlices[i].ToString(System.Globalization.CultureInfo.InvariantCulture);
                }
            }
        }
    }

    /// <summary>
    /// When we need to load a report from a file.
    /// </summary>
    public static class RuntimeTaskReportSensitivitySerializer
    {
        /// <summary>
        /// Given without the leading dot.
        /// </summary>
        public const string FileExtension = "vsrp";

        private static readonly Version SerializerVersion = new System.Version(0, 1, 0, 0);

        /// <summary>
        /// Keys of the legacy id table; a file lacking either key fails with KeyNotFoundException.
        /// </summary>
        private static int REPORT_UNIQUEID = 1000;
        private static int REPORT_NAME = 1001;

        /// <summary>
        /// The gzip magic bytes 0x1f, 0x8b read as a little-endian UInt16.
        /// </summary>
        public const ushort GZIP_LEAD_BYTES = 0x8b1f;

        /// <summary>
        /// data needs at least 2 bytes; only the first two are compared.
        /// </summary>
        public static bool IsGZipCompressedData(byte[] data)
        {
            return BitConverter.ToUInt16(data, 0) == RuntimeTaskReportSensitivitySerializer.GZIP_LEAD_BYTES;
        }

        /// <summary>
        /// Only lets the report types and the plain values they hold be read from a file.
        /// </summary>
        private sealed class ReportTypeBinder : SerializationBinder
        {
            /// <summary>
            /// Array types are unwrapped to their element type, so double[][] is checked as double.
            /// A type outside this list, or one Type.GetType cannot resolve, ends the load with
            /// SerializationException. A new field of another type in these classes must be added
            /// here before files holding it can load.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = Type.GetType(typeName + ", " + assemblyName, false);
                Type elementType = type;
                while (elementType != null && elementType.IsArray)
                {
                    elementType = elementType.GetElementType();
                }
                if (elementType == typeof(RuntimeTaskReportSensitivity.SerializedReport)
                    || elementType == typeof(RuntimeTaskReportSensitivity.Record)
                    || elementType == typeof(RuntimeTaskReportSensitivity.FieldInfo)
                    || elementType == typeof(double)
                    || elementType == typeof(int)
                    || elementType == typeof(bool)
                    || elementType == typeof(string)
                    || elementType == typeof(DateTime)
                    || elementType == typeof(TimeSpan))
                {
                    return type;
                }
                throw new SerializationException("Unexpected type in result file: " + typeName);
            }
        }

        /// <summary>
        /// Save a report as a binary file. The report contains all information needed to load the report back again. 
        /// </summary>
        public static void SaveToFile(RuntimeTaskReportSensitivity report, String filename, bool b)
        {
            // FileMode.Create replaces an existing file. The layout is one SerializedReport, then
            // one Record per entry of Records, all in a single gzip stream. Records are written
            // one at a time, so the List itself never reaches ReportTypeBinder, which would reject
            // it.
            using (var fs = new FileStream(filename, FileMode.Create))
            using (GZipStream zipper = new GZipStream(fs, CompressionMode.Compress))
            {
                BinaryFormatter BiFormatter = new BinaryFormatter();
                var serReport = new RuntimeTaskReportSensitivity.SerializedReport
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
                BiFormatter.Serialize(zipper, serReport);
                for (int i = 0; i < report.Records.Count; i++)
                {
                    BiFormatter.Serialize(zipper, report.Records[i]);
                }
            }
        }

        /// <summary>
        /// Load a report from file.
        /// </summary>
        public static RuntimeTaskReportSensitivity LoadFromFile(string filename)
        {
            var report = new RuntimeTaskReportSensitivity();
            using (var fileStream = new FileStream(filename, FileMode.Open))
            {
                // Gzip files go to the serialized-object reader first, then to the legacy reader.
                // Files without the gzip magic are read as plain BinaryFormatter objects, as
                // CreateOutputFile writes them when gzip is off.
                if (IsCompressedFileStream(fileStream))
                {
                    // try loading as the new serialized class format first
                    try
                    {
                        // The GZipStream inside this call closes fileStream, whether it succeeds
                        // or fails, so the fallback opens the file again.
                        LoadNewCompressedData(fileStream, report);
                    }
                    catch (Exception)
                    {
                        //fallback to old format for binary data
                        using (var fStream = new FileStream(filename, FileMode.Open))
                        {
                            // Any exception here propagates, including the version mismatch.
                            // Records is replaced by a new list, so records added by the failed
                            // first attempt do not remain.
                            LoadCompressedData(fStream, report);
                        }
                    }
                }
                else
                {
                    LoadBinaryData(fileStream, report);
                }
            }
            return report;
        }
        private static bool IsCompressedFileStream(FileStream fs)
        {
            bool result = false;
            // Rewinds before the probe and again in finally, so the chosen loader starts at byte
            // 0.
            if (fs.CanSeek)
            {
                fs.Seek(0, SeekOrigin.Begin);
            }
            try
            {
                byte[] b = new byte[4];
                // A file shorter than 2 bytes leaves zeros in b and counts as not compressed.
                fs.Read(b, 0, 4);
                if (IsGZipCompressedData(b))
                {
                    result = true;
                }
            }
            finally
            {
                fs.Seek(0, SeekOrigin.Begin);
            }
            return result;
        }
        private static void LoadCompressedData(FileStream fs, RuntimeTaskReportSensitivity report)
        {
            // Legacy layout, in order: version string; id count and (int, string) pairs;
            // IsRelativeTime; either double times or dates as tick-count strings; HasSaveTimes;
            // ParamInfos; FieldInfos; records; then HasSaveTimes again. Strings are BinaryReader
            // length-prefixed strings.
            using (GZipStream gzipStream = new GZipStream(fs, CompressionMode.Decompress))
            using (BinaryReader reader = new BinaryReader(gzipStream))
            {
                // ensure the version matches
                if (String.Compare(reader.ReadString(), SerializerVersion.ToString(), StringComparison.Ordinal) != 0)
                {
                    throw new System.ApplicationException("Result file (.vsrp) was saved with an earlier software version which is incompatible.");
                }

                Dictionary<int, string> ids = new Dictionary<int, string>();
                int itemCount = reader.ReadInt32();
                for (int i = 0; i < itemCount; i++)
                {
                    ids.Add(reader.ReadInt32(), reader.ReadString());
                }

                report.Name = ids[REPORT_NAME];
                report.UniqueID = ids[REPORT_UNIQUEID];

                report.IsRelativeTime = reader.ReadBoolean();
                // Relative files carry only double times. Calendar files carry DateTime and
                // TimeSpan values as tick counts written as decimal strings.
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
                    // This format does not hold the date strings, so they are rebuilt from the
                    // dates.
                    RuntimeTaskReportSensitivity.SetTimeSlices(report);
                    report.CalendarTimestep = new TimeSpan(long.Parse(reader.ReadString()));
                    report.CalendarStartTime = new DateTime(long.Parse(reader.ReadString()));
                    report.CalendarEndTime = new DateTime(long.Parse(reader.ReadString()));

                    report.SaveTimeSlices = ReadDatesArray(reader);
                    report.SaveCalendarTimestep = new TimeSpan(long.Parse(reader.ReadString()));
                    report.SaveCalendarStartTime = new DateTime(long.Parse(reader.ReadString()));
                    report.SaveCalendarEndTime = new DateTime(long.Parse(reader.ReadString()));
                }

                // Read here and again after the records. The later array replaces this one, but
                // both must be read to keep the stream position right.
                report.HasSaveTimes = ReadIntArray(reader);

                //read param info
                itemCount = reader.ReadInt32();
                // Each info is four strings, in the order EntityType, EntityName, VariableName,
                // DisplayName.
                report.ParamInfos = new RuntimeTaskReportSensitivity.FieldInfo[itemCount];
                for (int i = 0; i < itemCount; i++)
                {
                    report.ParamInfos[i] = new RuntimeTaskReportSensitivity.FieldInfo();
                    report.ParamInfos[i].EntityType = reader.ReadString();
                    report.ParamInfos[i].EntityName = reader.ReadString();
                    report.ParamInfos[i].VariableName = reader.ReadString();
                    report.ParamInfos[i].DisplayName = reader.ReadString();
                }
                itemCount = reader.ReadInt32();
                report.FieldInfos = new RuntimeTaskReportSensitivity.FieldInfo[itemCount];
                for (int i = 0; i < itemCount; i++)
                {
                    report.FieldInfos[i] = new RuntimeTaskReportSensitivity.FieldInfo();
                    report.FieldInfos[i].EntityType = reader.ReadString();
                    report.FieldInfos[i].EntityName = reader.ReadString();
                    report.FieldInfos[i].VariableName = reader.ReadString();
                    report.FieldInfos[i].DisplayName = reader.ReadString();
                }

                //read records
                itemCount = reader.ReadInt32();
                // Legacy records carry no seeds, so NoiseSeed and SensitivitySeed stay 0.
                report.Records = new List<RuntimeTaskReportSensitivity.Record>(itemCount);
                for (int i = 0; i < itemCount; i++)
                {
                    int iteration = reader.ReadInt32();
                    double[] parameters = ReadDoubleArray(reader);
                    double[][] values = Read2DDoubleArray(reader);

                    var record = new RuntimeTaskReportSensitivity.Record
                    {
                        Iteration = iteration,
                        Parameters = parameters,
                        Values = values,
                    };
                    report.Records.Add(record);
                }

                itemCount = reader.ReadInt32();
                report.HasSaveTimes = new int[itemCount];
                for (int i = 0; i < itemCount; i++)
                {
                    report.HasSaveTimes[i] = reader.ReadInt32();
                }
            }
        }

        private static void LoadNewCompressedData(FileStream fileStream, RuntimeTaskReportSensitivity report)
        {
            using (GZipStream zipper = new GZipStream(fileStream, CompressionMode.Decompress))
            {
                // GZipStream cannot seek or report its length, so the whole payload is
                // decompressed into memory to let the loop stop at ms.Length.
                var ms = new MemoryStream();
                zipper.CopyTo(ms);
                ms.Position = 0;

                BinaryFormatter BiFormatter = new BinaryFormatter();
                BiFormatter.Binder = new ReportTypeBinder();
                bool first = true;
                while (ms.Position != ms.Length)
                {
                    // The first object must be a SerializedReport. Any other type fails the cast,
                    // and LoadFromFile then tries the legacy format. An empty payload leaves the
                    // report with default values and no records.
                    if (first) // Kluge to distinguish serialised records to have meta data (name etc) 1st in file.
                    {
                        first = false;
                        var serReport = (RuntimeTaskReportSensitivity.SerializedReport)BiFormatter.Deserialize(ms);
                        report.Name = serReport.Name;
                        report.UniqueID = serReport.UniqueID;
                        report.Filepath = serReport.Filepath;
                        report.FieldInfos = serReport.FieldInfos;
                        report.ParamInfos = serReport.ParamInfos;
                        report.StartTime = serReport.StartTime;
                        report.EndTime = serReport.EndTime;
                        report.Timestep = serReport.Timestep;
                        report.IsRelativeTime = serReport.IsRelativeTime;
                        report.TimeStamp = serReport.TimeStamp;
                        report.TimeSlices = serReport.TimeSlices;
                        report.TimeSliceStrings = serReport.TimeSliceStrings;
                        report.CalendarStartTime = serReport.CalendarStartTime;
                        report.CalendarEndTime = serReport.CalendarEndTime;
                        report.CalendarTimestep = serReport.CalendarTimestep;
                        report.SaveStartTime = serReport.SaveStartTime;
                        report.SaveEndTime = serReport.SaveEndTime;
                        report.SaveTimestep = serReport.SaveTimestep;
                        report.SaveTimeStamps = serReport.SaveTimeStamps;
                        report.SaveCalendarStartTime = serReport.SaveCalendarStartTime;
                        report.SaveCalendarEndTime = serReport.SaveCalendarEndTime;
                        report.SaveCalendarTimestep = serReport.SaveCalendarTimestep;
                        report.SaveTimeSlices = serReport.SaveTimeSlices;
                        report.HasSaveTimes = serReport.HasSaveTimes;
                    }
                    // ...then model runs.
                    else
                    {
                        // Every object after the first must be a Record; records are appended in
                        // file order.
                        var record = (RuntimeTaskReportSensitivity.Record)BiFormatter.Deserialize(ms);
                        report.Records.Add(record);
                    }
                }
            }
        }

        private static void LoadBinaryData(FileStream fileStream, RuntimeTaskReportSensitivity report)
        {
            BinaryFormatter BiFormatter = new BinaryFormatter();
            BiFormatter.Binder = new ReportTypeBinder();
            bool first = true;
            // Same object order as the gzip format, read straight from the file. Reading stops
            // only at the end of the file, so a cut-off last object throws.
            while (fileStream.Position != fileStream.Length)
            {
                if (first) // Kluge to distinguish serialized records to have meta data (name etc) 1st in file.
                {
                    first = false;
                    var serReport = (RuntimeTaskReportSensitivity.SerializedReport)BiFormatter.Deserialize(fileStream);
                    report.Name = serReport.Name;
                    report.UniqueID = serReport.UniqueID;
                    report.Filepath = serReport.Filepath;
                    report.FieldInfos = serReport.FieldInfos;
                    report.ParamInfos = serReport.ParamInfos;
                    report.StartTime = serReport.StartTime;
                    report.EndTime = serReport.EndTime;
                    report.Timestep = serReport.Timestep;
                    report.IsRelativeTime = serReport.IsRelativeTime;
                    report.TimeStamp = serReport.TimeStamp;
                    report.TimeSlices = serReport.TimeSlices;
                    report.TimeSliceStrings = serReport.TimeSliceStrings;
                    report.CalendarStartTime = serReport.CalendarStartTime;
                    report.CalendarEndTime = serReport.CalendarEndTime;
                    report.CalendarTimestep = serReport.CalendarTimestep;
                    report.SaveStartTime = serReport.SaveStartTime;
                    report.SaveEndTime = serReport.SaveEndTime;
                    report.SaveTimestep = serReport.SaveTimestep;
                    report.SaveTimeStamps = serReport.SaveTimeStamps;
                    report.SaveCalendarStartTime = serReport.SaveCalendarStartTime;
                    report.SaveCalendarEndTime = serReport.SaveCalendarEndTime;
                    report.SaveCalendarTimestep = serReport.SaveCalendarTimestep;
                    report.SaveTimeSlices = serReport.SaveTimeSlices;
                    report.HasSaveTimes = serReport.HasSaveTimes;
                }
                // ...then model runs.
                else
                {
                    var record = (RuntimeTaskReportSensitivity.Record)BiFormatter.Deserialize(fileStream);
                    report.Records.Add(record);
                }
            }
        }

        /// <summary>
        /// An Int32 count, then each date as its tick count in a decimal string.
        /// </summary>
        private static DateTime[] ReadDatesArray(this BinaryReader reader)
        {
            int count = reader.ReadInt32();
            DateTime[] itemsArray = new DateTime[count];
            for (int i = 0; i < count; i++)
            {
                itemsArray[i] = new DateTime(long.Parse(reader.ReadString()));
            }
            return itemsArray;
        }

        /// <summary>
        /// An Int32 count, then that many doubles. A count of 0 gives an empty array, never null.
        /// </summary>
        private static double[] ReadDoubleArray(this BinaryReader reader)
        {
            int count = reader.ReadInt32();
            double[] itemArray = new double[count];
            for (int i = 0; i < count; i++)
            {
                itemArray[i] = reader.ReadDouble();
            }
            return itemArray;
        }

        private static int[] ReadIntArray(this BinaryReader reader)
        {
            int count = reader.ReadInt32();
            int[] itemArray = new int[count];
            for (int i = 0; i < count; i++)
            {
                itemArray[i] = reader.ReadInt32();
            }
            return itemArray;
        }

        /// <summary>
        /// A jagged array. For example, a count of 2, then a row of 3 doubles and a row of 1, gives
        /// rows of lengths 3 and 1.
        /// </summary>
        private static double[][] Read2DDoubleArray(this BinaryReader reader)
        {
            int count = reader.ReadInt32();
            double[][] itemArray = new double[count][];
            for (int i = 0; i < count; i++)
            {
                itemArray[i] = ReadDoubleArray(reader);
            }
            return itemArray;
        }
    }
}
