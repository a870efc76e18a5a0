/*
 * Describes one model run: its start, end and step as numbers and as calendar dates, the time
 * unit, save window and save list, random seed, sensitivity output settings, input and time series
 * data, and analysis setup. It is cloneable and raises PropertyChanged, so bound views can follow
 * edits.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace VentityGlobals.CommonModelStructure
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

        double InitialSaveTime { get; set; }

        double FinalSaveTime { get; set; }

        double SaveTimeStep { get; set; }

        DateTime InitialSaveCalendarTime { get; set; }

        DateTime FinalSaveCalendarTime { get; set; }

        string SensitivityFilePath { get; set; }

        string SensitivityFileFormat { get; set; }

        string SensitivityResultsInMemory { get; set; }

        /// <summary>
        /// Browsable(false) hides Data from property grids, while TimeSeriesData below stays
        /// visible.
        /// </summary>
        [Browsable(false)]
        List<IModelDataNode> Data { get; set; }

        List<IModelDataNode> TimeSeriesData { get; set; }

        IModelAnalysisConfig Analysis { get; set; }
    }
}
