/*
 * Settings for one model run: name, Guid, save list, relative and calendar start and end times,
 * timestep, time unit, optional random seed, enabled flag, data and time-series nodes, and an
 * analysis configuration; cloneable and raising property-change events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using SynoLio.Model;
using SynoLio.Utils;
using SynoLio.Results;

namespace SynoLio
{
    public interface IModelRunConfig : ICloneable, INotifyPropertyChanged
    {
        string Name { get; set; }
        string Guid { get; set; }
        IModelSaveList SaveList { get; set; }
        double InitialTime { get; set; }
        double FinalTime { get; set; }
        int? RandomSeed { get; set; }
        bool UsingCalendarTime { get; set; }
        DateTime InitialCalendarTime { get; set; }
        DateTime FinalCalendarTime { get; set; }
        double Timestep { get; set; }
        string UnitOfTime { get; set; }
        bool Enabled { get; set; }
        /// <summary>
        /// Browsable(false) hides Data from property grids while TimeSeriesData stays visible.
        /// </summary>
        [Browsable(false)]
        List<IModelDataNode> Data { get; set; }
        List<IModelDataNode> TimeSeriesData { get; set; }
        IModelAnalysisConfig Analysis { get; set; }
    }

}
