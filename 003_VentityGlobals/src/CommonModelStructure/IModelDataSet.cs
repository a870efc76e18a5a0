/*
 * A data node that holds its files in a UniqueItemsList and is flagged as global or default.
 */
using System;

using JalsaRio;
using SynoLio.Utils;

namespace VentityGlobals.CommonModelStructure
{
    public interface IModelDataSet : IModelDataNode, ICloneable
    {
        bool IsGlobalDataSet { get; }

        bool IsDefaultDataSet { get; }

        UniqueItemsList<IModelDataSetFile> Files { get; }
    }
}
