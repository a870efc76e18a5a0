/*
 * Reads and writes a ScenarioResult as one binary stream, optionally gzip-compressed. The stream
 * holds a version string, a flag saying whether counts and numbers are stored as text, a metadata
 * dictionary, error and warning arrays, the model data, and finally a noise seed. The model data
 * nests entity types, entities, value logs and variable values. Each Write method has a Read
 * counterpart that must consume the same fields in the same order, since only counts and string
 * length prefixes mark where fields end. The Ext helpers route most counts and numbers through the
 * text-or-binary flag.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using MathNet.Numerics.Statistics;
using SynoLio.Attributes;

#pragma warning disable CA2101

namespace SynoLio.Results
{
    public static class ScenarioResultSerializer
    {
        /// <summary>
        /// Metadata keys are written as these member names and parsed back by name, so members may
        /// be reordered or added. Renaming one makes its entries in existing files unreadable: they
        /// are skipped, and ReadMetadata falls back to the default.
        /// </summary>
        private enum Params
        {
            ModelName, ModelVersion, Summary, ScenarioName, UniqueID, RunDuration, ScenarioConstructionBegan,
            ScenarioConstructionCompleted, ScenarioExecutionBegan, ScenarioExecutionCompleted, RanSuccessfully,
            CompletedAt, CalendarStartTime, CalendarEndTime, RelativeStartTime, RelativeEndTime, DeltaT, Username,
            IsRelativeTime, RelativeTimeStep, UnitOfTime
        }

        public const string FileExtension = "vsr";

        private const bool SaveNumbersAsStrings = false;

        private static readonly Version SerializerVersion = new Version(0, 1, 0, 1);

        /// <summary>
        /// The decompress argument alone decides whether the file is read through gzip. It has to
        /// match the compress choice used when saving, since the file carries no marker to tell the
        /// two apart.
        /// </summary>
        public static ScenarioResult LoadFromFileBinary(string filePath, bool decompress)
        {
            var result = new ScenarioResult();
            using (var fileStream = new FileStream(filePath, FileMode.Open))
            {
                if (decompress)
                {
                    using (var gzipStream = new GZipStream(fileStream, CompressionMode.Decompress))
                    using (var bufferedStream = new BufferedStream(gzipStream, 65536))
                    using (var binaryReader = new BinaryReader(bufferedStream))
                    {
                        ReadScenarioResult(binaryReader, result);
                    }
                }
                else
                {
                    using (var bufferedStream = new BufferedStream(fileStream, 65536))
                    using (var binaryReader = new BinaryReader(bufferedStream))
                    {
                        ReadScenarioResult(binaryReader, result);
                    }
                }
                return result;
            }
        }

        private static void ReadScenarioResult(BinaryReader ms, ScenarioResult sr)
        {
            const string firstVersionWithIntegrity = "0.1.0.1";
            var serializerVersion = ms.ReadString();
            if (string.Compare(serializerVersion, firstVersionWithIntegrity, StringComparison.Ordinal) < 0)
            {
                throw new ApplicationException("Result file was saved with an earlier software version which is " +
                                               "incompatible.");
            }
            // SaveToFileBinary writes this flag as false. When true, each value read through the
            // Ext helpers is a length-prefixed string parsed back into a number instead of a
            // fixed-width int or double.
            var fromStrings = ms.ReadBoolean();

            ReadMetadata(ms, sr, fromStrings);

            sr.ModelErrors = ReadArrayExt(ms, ms.ReadString, fromStrings);
            // Warnings are read by hand but in the same layout WriteArrayExt produces: a count
            // followed by that many strings.
            var numWarnings = ReadInt32Ext(ms, fromStrings);
            var warnings = new string[numWarnings];
            for (var i = 0; i < numWarnings; i++)
            {
                warnings[i] = ms.ReadString();
            }
            sr.ModelWarnings = warnings;
            sr.ModelData = ReadModelData(ms, sr, fromStrings);
            // A stream that ends before the seed is accepted and leaves NoiseSeed at whatever
            // value the new ScenarioResult already held; other read errors still propagate.
            try
            {
                sr.NoiseSeed = ReadInt32Ext(ms, fromStrings);
            }
            catch (EndOfStreamException)
            {
                // no noise seed in the requested scenario results.
            }
        }

        private static void ReadMetadata(BinaryReader ms, ScenarioResult sr, bool fromStrings)
        {
            var metadata = ReadDictionaryExt(ms, fromStrings);

            // A key that is absent, or present with an empty value, yields the default, which then
            // goes through the same parse call as a stored value.
            string ValueOrDefault(Params @params, string defaultValue)
            {
                metadata.TryGetValue(@params, out string value);
                return string.IsNullOrEmpty(value) ? defaultValue : value;
            }

            sr.ModelName = ValueOrDefault(Params.ModelName, "model");
            sr.ModelVersion = Version.Parse(ValueOrDefault(Params.ModelVersion, "0.0.0.0"));

            sr.Summary = ValueOrDefault(Params.Summary, string.Empty);

            sr.ScenarioName = ValueOrDefault(Params.ScenarioName, "scenario");
            sr.UniqueID = ValueOrDefault(Params.UniqueID, "uniqueID");

            sr.RunDuration = TimeSpan.Parse(ValueOrDefault(Params.RunDuration, "0"));
            sr.ScenarioConstructionBegan = DateTime.Parse(ValueOrDefault(Params.ScenarioConstructionBegan, "0"), CultureInfo.InvariantCulture);
            sr.ScenarioConstructionCompleted = DateTime.Parse(ValueOrDefault(Params.ScenarioConstructionCompleted, "0"), CultureInfo.InvariantCulture);
            sr.ScenarioExecutionBegan = DateTime.Parse(ValueOrDefault(Params.ScenarioExecutionBegan, "0"), CultureInfo.InvariantCulture);
            sr.ScenarioExecutionCompleted = DateTime.Parse(ValueOrDefault(Params.ScenarioExecutionCompleted, "0"), CultureInfo.InvariantCulture);
            sr.RanSuccessfully = bool.Parse(ValueOrDefault(Params.RanSuccessfully, "true"));
            sr.CompletedAt = DateTime.Parse(ValueOrDefault(Params.CompletedAt, "0"), CultureInfo.InvariantCulture);
            sr.CalendarStartTime = DateTime.Parse(ValueOrDefault(Params.CalendarStartTime, "0"), CultureInfo.InvariantCulture);
            sr.CalendarEndTime = DateTime.Parse(ValueOrDefault(Params.CalendarEndTime, "0"), CultureInfo.InvariantCulture);

            sr.CalendarTimeStep = TimeSpan.Parse(ValueOrDefault(Params.DeltaT, "0"));
            sr.RelativeStartTime = double.Parse(ValueOrDefault(Params.RelativeStartTime, "0"), CultureInfo.InvariantCulture);
            sr.RelativeEndTime = double.Parse(ValueOrDefault(Params.RelativeEndTime, "0"), CultureInfo.InvariantCulture);
            sr.RelativeTimestep = double.Parse(ValueOrDefault(Params.RelativeTimeStep, "0"), CultureInfo.InvariantCulture);
            sr.Username = ValueOrDefault(Params.Username, "username");
            sr.IsRelativeTime = bool.Parse(ValueOrDefault(Params.IsRelativeTime, "false"));

            sr.UnitOfTime = ValueOrDefault(Params.UnitOfTime, string.Empty);
        }

        private static PM_ModelData ReadModelData(BinaryReader reader, ScenarioResult result, bool fromStrings)
        {
            var md = new PM_ModelData
            {
                IsRelativeTime = result.IsRelativeTime,
                ModelName = result.ModelName
            };
            // Entity types are keyed by the name each one reads first; a repeated name makes
            // Dictionary.Add throw and the whole load fails. EntityTypeNames is then taken from
            // the dictionary keys.
            var numEtds = ReadInt32Ext(reader, fromStrings);
            var entityTypes = new Dictionary<string, PM_EntityTypeData>();
            for (var i = 0; i < numEtds; i++)
            {
                var etd = ReadEntityTypeData(reader, result, fromStrings);
                entityTypes.Add(etd.EntityTypeName, etd);
            }
            md.EntityTypes = entityTypes;
            md.EntityTypeNames = md.EntityTypes.Keys.ToArray();
            // Time slices and time stamps are stored as invariant-culture strings whatever
            // fromStrings says; only their count follows the flag.
            md.TimeSlices = ReadArrayExt(reader, () =>
            {
                var text = reader.ReadString();
                return DateTime.Parse(text, CultureInfo.InvariantCulture);
            }, fromStrings);
            md.TimeStamp = ReadArrayExt(reader, () =>
            {
                var text = reader.ReadString();
                return double.Parse(text, CultureInfo.InvariantCulture);
            }, fromStrings);
            md.ScenarioIsVisible = true;
            return md;
        }

        private static PM_EntityTypeData ReadEntityTypeData(BinaryReader reader, ScenarioResult result,
            bool fromStrings)
        {
            // The type name comes ahead of the arrays because WriteModelData writes it just before
            // calling WriteEntityTypeData, which does not write it itself.
            var typeName = reader.ReadString();
            var etd = new PM_EntityTypeData(typeName)
            {
                AttributeNames = ReadArrayExt(reader, reader.ReadString, fromStrings),
                VariableNames = ReadArrayExt(reader, reader.ReadString, fromStrings)
            };
            // Runs after both name arrays are assigned and before any entity is read with etd
            // passed in.
            etd.BuildIndexes();
            etd.Entities = ReadArrayExt(reader, () => ReadEntityData(reader, etd, fromStrings), fromStrings);
            return etd;
        }

        private static PM_EntityData ReadEntityData(BinaryReader reader, PM_EntityTypeData entityType, bool fromStrings)
        {
            // Object initializers run in textual order, so these four assignments consume the
            // stream in the order WriteEntityData writes them; reordering the lines would shift
            // every later read.
            var ent = new PM_EntityData(entityType)
            {
                UniqueName = reader.ReadString(),
                ActiveStart = ReadInt32Ext(reader, fromStrings),
                ActiveEnd = ReadInt32Ext(reader, fromStrings),
                AttrValueLogs = ReadArrayExt(reader, () => ReadValueLog(reader, fromStrings), fromStrings)
            };
            // ActiveEnd is treated as one past the last saved slice: ActiveStart 3 and ActiveEnd 8
            // give FirstSave 3 and LastSave 7.
            ent.FirstSave = ent.ActiveStart;
            ent.LastSave = ent.ActiveEnd - 1;
            // An array of arrays: an outer count, then for each variable its own count and that
            // many doubles.
            ent.VarValues = ReadArrayExt(reader, () => ReadArrayExt(reader, () => ReadDoubleExt(reader, fromStrings), 
                fromStrings), fromStrings);
            ent.ResetDistinctValues();
            return ent;
        }

        private static ValueLog ReadValueLog(BinaryReader reader, bool fromStrings)
        {
            // RLLValues is read before AttributeName, matching WriteValueLog; each entry is a
            // value string followed by its starting time slice.
            var log = new ValueLog
            {
                RLLValues = ReadListExt(reader, () =>
                {
                    var data = new ValueLog.RLLValue
                    {
                        attributeValue = reader.ReadString(), 
                        startingTimeSlice = ReadInt32Ext(reader, fromStrings)
                    };
                    return data;
                }, fromStrings),
                AttributeName = reader.ReadString()
            };
            // WriteValueLog writes these two flags as false placeholders; they are read only to
            // keep the stream position aligned.
            reader.ReadBoolean();
            reader.ReadBoolean();
            log.Slots = ReadInt32Ext(reader, fromStrings);
            return log;
        }

        public static void SaveToFileBinary(ScenarioResult sr, string filePath, bool compress)
        {
            // The streams are chained as file, optional gzip, buffer and writer. They are created
            // outside using blocks so the finally block can close them in a set order.
            var wholeFileStream = new FileStream(filePath, FileMode.Create);
            var gzipStream = compress ? new GZipStream(wholeFileStream,
                CompressionMode.Compress) : null;
            Stream targetStream = gzipStream;
            if (gzipStream == null)
            {
                targetStream = wholeFileStream;
            }
            var bufferedStream = new BufferedStream(targetStream, 65536);
            var binaryWriter = new BinaryWriter(bufferedStream);
            try
            {
                binaryWriter.Write(SerializerVersion.ToString());
                // Stored right after the version so the reader knows how to decode each count that
                // follows; with false, ints and doubles go out as raw binary.
                var preferStrings = false; // binary!
                binaryWriter.Write(preferStrings);

                var metadata = new Dictionary<Params, string>
                {
                    {Params.ModelName, sr.ModelName},
                    {Params.ModelVersion, sr.ModelVersion.ToString()},
                    {Params.Summary, sr.Summary},
                    {Params.ScenarioName, sr.ScenarioName},
                    {Params.UniqueID, sr.UniqueID},
                    {Params.RunDuration, sr.RunDuration.ToString()},
                    {Params.ScenarioConstructionBegan, sr.ScenarioConstructionBegan.ToString(CultureInfo.InvariantCulture)},
                    {Params.ScenarioConstructionCompleted, sr.ScenarioConstructionCompleted.ToString(CultureInfo.InvariantCulture)},
                    {Params.ScenarioExecutionBegan, sr.ScenarioExecutionBegan.ToString(CultureInfo.InvariantCulture)},
                    {Params.ScenarioExecutionCompleted, sr.ScenarioExecutionCompleted.ToString(CultureInfo.InvariantCulture)},
                    {Params.RanSuccessfully, sr.RanSuccessfully.ToString()},
                    {Params.CompletedAt, sr.CompletedAt.ToString(CultureInfo.InvariantCulture)},
                    {Params.CalendarStartTime, sr.CalendarStartTime.ToString(CultureInfo.InvariantCulture)},
                    {Params.CalendarEndTime, sr.CalendarEndTime.ToString(CultureInfo.InvariantCulture)},
                    {Params.DeltaT, sr.CalendarTimeStep.ToString()},
                    {Params.RelativeStartTime, sr.RelativeStartTime.ToString(CultureInfo.InvariantCulture)},
                    {Params.RelativeEndTime, sr.RelativeEndTime.ToString(CultureInfo.InvariantCulture)},
                    {Params.RelativeTimeStep, sr.RelativeTimestep.ToString(CultureInfo.InvariantCulture)},
                    {Params.Username, sr.Username},
                    {Params.IsRelativeTime, sr.IsRelativeTime.ToString(CultureInfo.InvariantCulture)},
                    {Params.UnitOfTime, sr.UnitOfTime}
                };
                // The order of these writes is the file format: ReadScenarioResult reads metadata,
                // errors, warnings, model data and seed in exactly this sequence.
                binaryWriter.WriteDictionaryExt(metadata, preferStrings);
                binaryWriter.WriteArrayExt(sr.ModelErrors, binaryWriter.Write, preferStrings);
                binaryWriter.WriteArrayExt(sr.ModelWarnings, binaryWriter.Write, preferStrings);
                WriteModelData(binaryWriter, sr.ModelData, preferStrings);
                // Written as a plain int, which the reader's ReadInt32Ext matches only because
                // preferStrings is false.
                binaryWriter.Write(sr.NoiseSeed);
            }
            finally
            {
                // Disposing the writer first flushes its buffered bytes down the chain and closes
                // the streams beneath it, so gzip writes its trailer before the file closes. The
                // later Dispose calls find their streams already closed, and gzipStream is null
                // when not compressing.
                binaryWriter?.Dispose();
                bufferedStream?.Dispose();
                gzipStream?.Dispose();
                wholeFileStream?.Dispose();
            }
        }

        private static void WriteModelData(BinaryWriter br, PM_ModelData modelData, bool asStrings)
        {
            // Writes the type count, then for each type its name followed by its data; the name
            // becomes the key ReadModelData uses to rebuild the dictionary.
            br.WriteExt(modelData.EntityTypeNames.Count(), asStrings);
            foreach (var entityTypeName in modelData.EntityTypeNames)
            {
                br.Write(entityTypeName);
                var entityTypeData = modelData.GetEntityTypeData(entityTypeName);
                WriteEntityTypeData(br, entityTypeData, asStrings);
            }
            // The values go out as invariant text regardless of asStrings, matching the string
            // parsing in ReadModelData.
            br.WriteArrayExt(modelData.TimeSlices, t => br.Write(t.ToString(CultureInfo.InvariantCulture)),
                asStrings);
            br.WriteArrayExt(modelData.TimeStamp, t => br.Write(t.ToString(CultureInfo.InvariantCulture)),
                asStrings);
        }

        /// <summary>
        /// Writes names and entities only; WriteModelData has already written the entity type's own
        /// name.
        /// </summary>
        private static void WriteEntityTypeData(BinaryWriter br, PM_EntityTypeData entityTypeData, bool asStrings)
        {
            br.WriteArrayExt(entityTypeData.AttributeNames, br.Write, asStrings);
            br.WriteArrayExt(entityTypeData.VariableNames, br.Write, asStrings);
            br.WriteArrayExt(entityTypeData.Entities, data => WriteEntityData(br, data, asStrings), asStrings);
        }

        private static void WriteEntityData(BinaryWriter br, PM_EntityData entityData, bool asStrings)
        {
            br.Write(entityData.UniqueName);
            br.WriteExt(entityData.ActiveStart, asStrings);
            br.WriteExt(entityData.ActiveEnd, asStrings);
            br.WriteArrayExt(entityData.AttrValueLogs, log => WriteValueLog(br, log, asStrings), asStrings);
            // Each inner array carries its own count, so variables may hold different numbers of
            // values.
            br.WriteArrayExt(entityData.VarValues, b =>
            {
                br.WriteArrayExt(b, d => br.WriteExt(d, asStrings), asStrings);
            }, asStrings);
        }

        private static void WriteValueLog(BinaryWriter br, ValueLog valueLog, bool asStrings)
        {
            br.WriteArrayExt(valueLog.RLLValues, value =>
            {
                br.Write(value.attributeValue);
                br.WriteExt(value.startingTimeSlice, asStrings);
            }, asStrings);
            br.Write(valueLog.AttributeName);
            // Two constant false flags keep the layout ReadValueLog expects, which reads and
            // discards them.
            var deprecated = false;
            br.Write(deprecated);
            br.Write(deprecated);
            br.WriteExt(valueLog.Slots, asStrings);
        }

        /// <summary>
        /// The text form uses the invariant culture so the decimal separator does not depend on the
        /// machine.
        /// </summary>
        private static void WriteExt(this BinaryWriter writer, double val, bool toString)
        {
            if (toString)
            {
                writer.Write(val.ToString(CultureInfo.InvariantCulture));
            }
            else
            {
                writer.Write(val);
            }
        }

        private static void WriteExt(this BinaryWriter writer, int val, bool toString)
        {
            if (toString)
            {
                writer.Write(val.ToString());
            }
            else
            {
                writer.Write(val);
            }
        }

        /// <summary>
        /// The flag chooses between a length-prefixed string parsed back and a fixed-width value: 8
        /// bytes for a double, 4 for an int.
        /// </summary>
        private static double ReadDoubleExt(this BinaryReader reader, bool fromString)
        {
            return fromString ? double.Parse(reader.ReadString()) : reader.ReadDouble();
        }

        private static int ReadInt32Ext(this BinaryReader reader, bool fromString)
        {
            return fromString ? int.Parse(reader.ReadString()) : reader.ReadInt32();
        }

        /// <summary>
        /// Reads a count, then calls readAction that many times, so readAction must consume exactly
        /// one element's bytes. A count of zero gives an empty array, and a negative count makes
        /// the array allocation throw.
        /// </summary>
        private static T[] ReadArrayExt<T>(this BinaryReader reader, Func<T> readAction, bool fromString)
        {
            var count = ReadInt32Ext(reader, fromString);
            var result = new T[count];
            for (var i = 0; i < count; i++)
            {
                result[i] = readAction();
            }

            return result;
        }

        /// <summary>
        /// A null sequence is written as count 0 with no elements, so it comes back from
        /// ReadArrayExt as an empty array, not null.
        /// </summary>
        private static void WriteArrayExt<T>(this BinaryWriter writer, IEnumerable<T> theArray, Action<T> writeAction,
            bool asStrings)
        {
            var numItems = theArray != null ? theArray.Count() : 0;
            WriteExt(writer, numItems, asStrings);
            if (numItems == 0)
            {
                return;
            }

            foreach (var t in theArray)
            {
                writeAction(t);
            }
        }

        /// <summary>
        /// Each entry is the enum member name and its value as two strings; only the count goes
        /// through the text-or-binary flag.
        /// </summary>
        private static void WriteDictionaryExt(this BinaryWriter writer, Dictionary<Params, string> dict,
            bool asStrings)
        {
            writer.WriteExt(dict.Count, asStrings);
            foreach (var kvp in dict)
            {
                writer.Write(kvp.Key.ToString());
                writer.Write(kvp.Value);
            }
        }

        private static Dictionary<Params, string> ReadDictionaryExt(this BinaryReader reader, bool fromStrings)
        {
            // The stored count sizes the dictionary and sets how many key and value pairs are
            // consumed, skipped ones included.
            var items = ReadInt32Ext(reader, fromStrings);
            var dict = new Dictionary<Params, string>(items);
            for (var i = 0; i < items; i++)
            {
                try
                {
                    // Both strings are read before the key is parsed, so an unknown key name, whose
                    // ArgumentException is caught below, skips only its own entry.
                    var keyName = reader.ReadString();
                    var value = reader.ReadString();
                    var key = (Params) Enum.Parse(typeof(Params), keyName);
                    // Dictionary.Add throws ArgumentException for a repeated key too, so a
                    // duplicate is skipped by the same catch and the first value is kept.
                    dict.Add(key, value);
                }
                catch (ArgumentException)
                {
                    // handled with tryParse, key not found
                }
            }

            return dict;
        }

        /// <summary>
        /// Same layout as ReadArrayExt, but builds a List sized to the stored count, as RLLValues
        /// needs.
        /// </summary>
        private static List<T> ReadListExt<T>(this BinaryReader reader, Func<T> readAction, bool fromString)
        {
            var count = ReadInt32Ext(reader, fromString);
            var result = new List<T>(count);
            for (var i = 0; i < count; i++)
            {
                result.Add(readAction());
            }

            return result;
        }
    }
}
#pragma warning restore CA2101
