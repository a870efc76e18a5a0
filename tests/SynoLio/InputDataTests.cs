/*
 * Drives the Tank model through the TankSession helpers to see how input data enters a run. Tables
 * named after the model's entity types add keyed entities and their attributes, a table for an
 * unknown type is skipped, and a non-numeric value fails the run. Other tests cover
 * FastInputDataSetBase keeping one table per type and surviving a file round trip, XML
 * serialisation of an empty mapping list, and the runtime names of singular entity types.
 */
using System.Data;
using System.Linq;
using SynoLio.ModelInput;
using Xunit;

namespace VentityTests.SynoLio
{
    public class InputDataTests
    {
        [Fact]
        public void KeyedEntitiesOfADataSetAppearInTheRunAndItsResult()
        {
            var session = TankSession.NewRelative();
            var input = new DataSet();
            input.Tables.Add(TankSession.Tanks("T1", "North", 3.0, "T2", "South", 8.0));
            var unknown = new DataTable("Pump");
            // This table is shaped like a keyed entity table, but Pump is no entity type of this
            // model, so the run must ignore it rather than fail.
            unknown.Columns.Add("*Name", typeof(string));
            unknown.Rows.Add("P1");
            input.Tables.Add(unknown);
            session.AddInputData(input);

            var result = TankSession.Run(session);

            Assert.Equal(new[] { "T1", "T2" }, result.GetEntityNamesForEntityType("Tank").OrderBy(n => n));
            // T2 starts at 8, and its level at index 1 of the results is expected to be 9.
            Assert.Equal(9, result.GetResultsForOneVariable("Tank", "T2", "Level")[1]);
            var table = result.DataReport.CreateNewTable("Tank");
            // The Region given in the input table must reach the data report, where it is found by
            // entity name.
            Assert.Equal("South", table.Select("EntityName = 'T2'")[0]["Region"]);
            // The skipped Pump table must leave no entity type data behind.
            Assert.Null(result.ModelData.GetEntityTypeData("Pump"));
        }

        [Fact]
        public void ATableWithABadValueFailsTheRun()
        {
            var session = TankSession.NewRelative();
            var table = new DataTable("Tank");
            table.Columns.Add("*Name", typeof(string));
            table.Columns.Add("Level", typeof(string));
            // A string column lets the bad text get into the input, so the model has to reject it
            // when it runs.
            table.Rows.Add("T1", "not a number");
            session.AddInputData(table);

            TankSession.AssertRunFails(session);
        }

        [Fact]
        public void AnInputDataSetKeepsOneTablePerEntityType()
        {
            var dataSet = new FastInputDataSetBase("input");
            dataSet.AddFastInputDataTable(new FastInputDataTableBase("Tank"));
            // A second Tank table adds no new type name, so each type appears once.
            dataSet.AddFastInputDataTable(new FastInputDataTableBase("Tank"));
            dataSet.AddFastInputDataTable(new FastInputDataTableBase("Pump"));
            Assert.Equal(new[] { "Pump", "Tank" }, dataSet.EntityTypeNames.OrderBy(n => n));

            var path = System.IO.Path.GetTempFileName();
            dataSet.WriteData(path);
            var read = new FastInputDataSetBase("read");
            read.ReadData(path);
            var readXls = new FastInputDataSetBase("read");
            // The same file must also load through ReadXLSData and give the same type names.
            readXls.ReadXLSData(path);
            Assert.All(new[] { read, readXls }, set => Assert.Equal(new[] { "Pump", "Tank" }, set.EntityTypeNames.OrderBy(n => n)));
        }

        [Fact]
        public void AnEmptyMappingListReadsBack()
        {
            var serializer = new System.Xml.Serialization.XmlSerializer(typeof(global::SynoLio.ListOfMappings), new System.Xml.Serialization.XmlRootAttribute("Mappings"));
            var text = new System.IO.StringWriter();
            serializer.Serialize(text, new global::SynoLio.ListOfMappings());
            // The serializer uses the root name Mappings, and an empty list must deserialise to an
            // empty list.
            Assert.Empty((global::SynoLio.ListOfMappings)serializer.Deserialize(new System.IO.StringReader(text.ToString())));
        }
    
        [Fact]
        public void SingularTypesAreKnownByTheNamesTheInputMapsUse()
        {
            var globals = new GeneratedCode.TankModel.TankModelGlobals();
            globals.EntityTypeInfoDictionary.Add("Weather Station", new global::SynoLio.Entity.VE_EntityTypeInformationBase
            {
                // A singular type with a space in its name and empty variable and attribute maps
                // is enough for the runtime context.
                EntityTypeName = "Weather Station", IsSingular = true, AllVariableIndexDictionary = new System.Collections.Generic.Dictionary<string, int>(),
                AttributeIndex = new System.Collections.Generic.Dictionary<string, int>()
            });
            var context = new global::SynoLio.RuntimeContext();
            context.InitializeFromEntityTypeInformation(globals);
            // The set holds the runtime form of the name, with the space turned into an
            // underscore.
            Assert.Contains("Weather_Station", context.SingularEntityHashSet);
            // ModelInputData also lists the model's own type, under the name model, among its
            // singular types.
            Assert.Contains("model", new ModelInputData(context).SingularEntityTypes);
        }
    }
}
