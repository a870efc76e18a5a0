/*
 * Global runtime services: a factory building a RuntimeModel from context, parent task, identity,
 * time control, optional seed and error keeper, plus entity type information and entity type
 * indices keyed by name.
 */
using System;
using System.Collections.Generic;
using SynoLio.Entity;
using SynoLio.Model;
using SynoLio.Utils;

namespace SynoLio
{
    public interface IVentityRuntimeGlobals
    {
        RuntimeModel NewRuntimeModel(RuntimeContext runtimeContext, IRuntimeTaskBase parentTask, string name, Version version, string owner, DateTime createdOrModified, TimeControl timeControl, int? randomSeed, ModelErrorKeeper keeper);
        Dictionary<string, VE_EntityTypeInformationBase> EntityTypeInfoDictionary { get; }
        Dictionary<string, int> EntityTypeIndices { get; set; }
    }
}
