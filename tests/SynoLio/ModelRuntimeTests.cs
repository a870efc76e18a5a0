using System.Linq;
using GeneratedCode.TankModel;
using SynoLio.Entity;
using SynoLio.Variables;
using Xunit;

namespace VentityTests.SynoLio
{
    /// <summary>
    /// The runtime parts that generated model code builds on: collections, entities and their
    /// type information.
    /// </summary>
    public class ModelRuntimeTests
    {
        private static TankRuntimeModel RunTwoTanks()
        {
            var session = TankSession.NewRelative(2);
            session.AddInputData(TankSession.Tanks("T1", "North", 1.0, "T2", "South", 2.0));
            TankSession.Run(session);
            return (TankRuntimeModel)session.ModelRunStatusDictionary[1].RuntimeModel;
        }

        [Fact]
        public void CollectionsCountAndListOnlyTheirMembers()
        {
            var tanks = RunTwoTanks().Tanks;
            var t1 = tanks.GetEntity("T1");

            tanks.Remove(uint.MaxValue);
            Assert.Equal(2, tanks.GetCount());
            tanks.Remove(t1);
            tanks.Remove(t1);
            Assert.Equal(1, tanks.GetCount());
            Assert.Equal(new[] { "T2" }, tanks.ActiveArray.Take(tanks.ActiveArraySize).Select(t => t.EntityName));
            Assert.Equal(-1, t1.GetDataVariableIndex("Pressure"));
        }

        [Fact]
        public void SavedVariablesHaveTheirOwnHistoryTypes()
        {
            var info = new VE_EntityTypeInformationBase
            {
                EntityTypeName = "Pump", AllVariableNames = new[] { "Pressure", "Flow" }, SavedVariableNames = new[] { "Flow" },
                AllHistoryTypes = new[] { ValueHistoryType.None, ValueHistoryType.Range }, AttributeNames = new string[0],
            };
            info.InitializeTypeInformation();
            Assert.Equal(ValueHistoryType.Range, info.GetValueHistoryType(info.GetSavedVariableIndex("Flow")));
        }
    }
}
