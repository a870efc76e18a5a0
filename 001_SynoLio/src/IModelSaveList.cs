/*
 * A named, cloneable list of save items with a read-only Guid and Version, a macro-variable flag,
 * a time configuration with its enabled flag, and an item-changed hook.
 */
using System;
using System.Collections.Generic;
using SynoLio.Utils;
using SynoLio.Results;

namespace SynoLio
{
    public interface IModelSaveList : ICloneable
    {
        string Name { get; set; }
        string Guid { get; }
        int Version { get; }
        bool SaveMacroVariables { get; set; }
        void NotifyItemChanged();
        bool TimeCfgEnabled { get; set; }
        ITimeStepConfig TimeCfg { get; set; }
        IList<IModelSaveListItem> Items { get; }  
     }
}
