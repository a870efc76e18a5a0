// A small model written the way the model generator writes one: a globals class, a runtime model
// overriding the generated-code hooks, the "model" entity type and one entity type, Tank, keyed
// by the attribute Name, with the attribute Region, the stock Level and the flow Inflow.
using System;
using System.Collections.Generic;
using SynoLio;
using SynoLio.Attributes;
using SynoLio.Collections;
using SynoLio.Entity;
using SynoLio.Model;
using SynoLio.Sessions;
using SynoLio.Utils;
using SynoLio.Variables;

namespace GeneratedCode.TankModel
{
    public class TankModelGlobals : VentityRuntimeGlobalsBase, IVentityRuntimeGlobals
    {
        public const int ModelTypeIndex = 0;
        public const int TankTypeIndex = 1;

        public TankModelGlobals()
        {
            EntityTypeIndices = new Dictionary<string, int> { { "model", ModelTypeIndex }, { "Tank", TankTypeIndex } };
            EntityTypeInfoDictionary.Add("model", model.TypeInfo);
            EntityTypeInfoDictionary.Add("Tank", Tank.TypeInfo);
        }

        public RuntimeModel NewRuntimeModel(RuntimeContext runtimeContext, IRuntimeTaskBase parentTask, string name, Version version,
            string owner, DateTime createdOrModified, TimeControl timeControl, int? randomSeed, ModelErrorKeeper keeper)
        {
            return new TankRuntimeModel(runtimeContext, parentTask, name, version, owner, createdOrModified, timeControl, randomSeed, keeper);
        }

        internal static VE_EntityTypeInformationBase NewTypeInfo(string name, int index, bool singular, string[] variables,
            ValueHistoryType[] historyTypes, string[] attributes, string[] keyAttributes)
        {
            var info = new VE_EntityTypeInformationBase
            {
                EntityTypeName = name,
                EntityTypeIndexNumber = index,
                IsSingular = singular,
                AllVariableNames = variables,
                SavedVariableNames = variables,
                AllHistoryTypes = historyTypes,
                AttributeNames = attributes,
                KeyAttributeNames = keyAttributes,
            };
            info.InitializeTypeInformation();
            return info;
        }
    }

    public class TankRuntimeModel : RuntimeModel
    {
        public VE_MainCollection<Tank> Tanks;
        public model ModelEntity;
        public int SaveIndex;

        public TankRuntimeModel(RuntimeContext runtimeContext, IRuntimeTaskBase parentTask, string name, Version version, string owner,
            DateTime createdOrModified, TimeControl timeControl, int? randomSeed, ModelErrorKeeper keeper)
            : base(runtimeContext, parentTask, name, version, owner, createdOrModified, timeControl, randomSeed, keeper)
        {
        }

        public override void CreateMainCollections(int numberoftimeslices)
        {
            Tanks = new VE_MainCollection<Tank>(this, null, "");
            AddMainCollection(typeof(Tank), Tanks);
        }

        public override IEnumerable<string> GetSingularEntityTypes()
        {
            return new[] { "model" };
        }

        public override int GetEntityTypeNameIndex(string typeName)
        {
            return typeName == "model" ? TankModelGlobals.ModelTypeIndex : TankModelGlobals.TankTypeIndex;
        }

        public override VE_EntityTypeBase CreateEntity(int type, string name)
        {
            if (type == TankModelGlobals.ModelTypeIndex)
            {
                return ModelEntity ?? (ModelEntity = new model(this));
            }
            return Tanks.GetEntity(name) ?? new Tank(this, name);
        }

        public override VE_EntityTypeBase CreateEntity(int type, uint key, string name)
        {
            if (type == TankModelGlobals.ModelTypeIndex)
            {
                return CreateEntity(type, name);
            }
            return Tanks.GetEntity(key) ?? new Tank(this, name);
        }

        public override void ProcessOneSlice_GC(int currenttimeslice)
        {
            ModelEntity.StoreVariablesToResults();
            foreach (var tank in Tanks.AllEntitiesOfType)
            {
                tank.StoreVariablesToResults();
            }
            SaveIndex++;
            ProcessOneSliceNoSave_GC(currenttimeslice);
        }

        public override void ProcessOneSliceNoSave_GC(int currenttimeslice)
        {
            foreach (var tank in Tanks.AllEntitiesOfType)
            {
                tank.FlowsUpdateStocks();
            }
        }
    }

    public class model : VE_EntityType<model>
    {
        public static readonly VE_EntityTypeInformationBase TypeInfo = TankModelGlobals.NewTypeInfo("model",
            TankModelGlobals.ModelTypeIndex, true,
            new[] { "Initial Time", "Final Time", "Time Step", "Noise Seed", "Time" },
            new[] { ValueHistoryType.Constant, ValueHistoryType.Constant, ValueHistoryType.Constant, ValueHistoryType.Constant, ValueHistoryType.Range },
            new string[0], new string[0]);

        private readonly double[] _values = new double[4];

        public model(IRuntimeModel runtimeModel) : base(runtimeModel, null, "Model")
        {
            EntityTypeInformation = TypeInfo;
            ResultOffsets = TypeInfo.GetResultsIndex(MyRuntimeModel.RTModel_NumberOfTimeSlices + 1);
            ResultsValues = TypeInfo.GetNewResultsBuffer(MyRuntimeModel.RTModel_NumberOfTimeSlices + 1);
            AttributeValueLogs = new ValueLog[0];
        }

        public override void SetValue(int idx, double value)
        {
            if (idx >= 0 && idx < _values.Length)
            {
                _values[idx] = value;
            }
        }

        public override void StoreVariablesToResults()
        {
            for (var i = 0; i < _values.Length; i++)
            {
                ResultsValues[ResultOffsets[i]] = _values[i];
            }
        }
    }

    public class Tank : VE_EntityType<Tank>
    {
        public const int LevelIndex = 0;
        public const int InflowIndex = 1;

        public static readonly VE_EntityTypeInformationBase TypeInfo = TankModelGlobals.NewTypeInfo("Tank",
            TankModelGlobals.TankTypeIndex, false,
            new[] { "Level", "Inflow" },
            new[] { ValueHistoryType.Range, ValueHistoryType.Range },
            new[] { "Name", "Region" }, new[] { "Name" });

        public double Level;
        public double Inflow = 1;
        public readonly VE_EntityAttribute Name_;
        public readonly VE_EntityAttribute Region;
        private int _firstSaveIndex;

        public Tank(IRuntimeModel runtimeModel, string name) : base(runtimeModel, null, name)
        {
            EntityTypeInformation = TypeInfo;
            ResultOffsets = TypeInfo.GetResultsIndex(MyRuntimeModel.RTModel_NumberOfTimeSlices + 1);
            ResultsValues = TypeInfo.GetNewResultsBuffer(MyRuntimeModel.RTModel_NumberOfTimeSlices + 1);
            AttributeValueLogs = new ValueLog[2];
            Name_ = new VE_EntityAttribute(this, 0, "Name", () => name);
            Region = new VE_EntityAttribute(this, 1, "Region", () => "");
            _firstSaveIndex = ((TankRuntimeModel)MyRuntimeModel).SaveIndex;
        }

        public override int NumberOfKeyAttributes() => 1;

        public override VE_EntityAttribute GetSingleKeyAttribute() => Name_;

        public override int MainCollectionIndex() => 0;

        public override void SetValue(int idx, double value)
        {
            if (idx == LevelIndex)
            {
                Level = value;
            }
            else if (idx == InflowIndex)
            {
                Inflow = value;
            }
        }

        public override void SetAttribute(int idx, int value)
        {
            if (idx == 1)
            {
                Region.SetCurrentValue(value);
            }
        }

        public override void StoreVariablesToResults()
        {
            var slot = ((TankRuntimeModel)MyRuntimeModel).SaveIndex - _firstSaveIndex;
            ResultsValues[ResultOffsets[LevelIndex] + slot] = Level;
            ResultsValues[ResultOffsets[InflowIndex] + slot] = Inflow;
        }

        public override void FlowsUpdateStocks()
        {
            Level += Inflow * MyRuntimeModel.RTModel_RelativeTimeStep;
        }
    }
}
