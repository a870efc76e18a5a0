/*
 * Holds one simulation run's settings: the time span in model and calendar units, the time step,
 * the seed, the data sets, the save list and the analysis. Every setter compares with the current
 * value and raises PropertyChanged only on a real change, so repeated assignments raise no events.
 * Clone returns a new configuration with the same Guid; it copies the two data lists into new
 * lists, but shares the save list, the analysis and the data nodes with the original.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace SynoLio
{
  public class ModelRunConfig : IModelRunConfig, ICloneable, INotifyPropertyChanged
    {
    public ModelRunConfig()
    {
      // Each new configuration gets a fresh Guid. The defaults describe a run from 0 to 120 with
      // step 1 in Day units, and a calendar span from today to four months later.
      Guid = System.Guid.NewGuid().ToString();
      Name = string.Empty;
      SaveList = null;
      Analysis = null;
      Data = new List<IModelDataNode>();
      TimeSeriesData = new List<IModelDataNode>();
      UnitOfTime = "Day";
      Timestep = 1.0;
      // The calendar end is set before the start; both setters only raise events, so the order has
      // no effect.
      FinalCalendarTime = DateTime.Today.AddMonths(4);
      InitialCalendarTime = DateTime.Today;
      FinalTime = 120.0;
      Enabled = true;
    }
    public object Clone()
    {
        // The object initializer runs after the default constructor, so it overwrites every
        // constructor default, including the new Guid, which is replaced by the source's.
        var runConfig = new ModelRunConfig()
        {
            Enabled = this.Enabled,
            Name = this.Name,
            Guid = this.Guid,
            SaveList = this.SaveList,
            Analysis = this.Analysis,
            Data = this.Data.ToList(),
            TimeSeriesData = this.TimeSeriesData.ToList(),
            InitialTime = this.InitialTime,
            FinalTime = this.FinalTime,
            UsingCalendarTime = this.UsingCalendarTime,
            InitialCalendarTime = this.InitialCalendarTime,
            FinalCalendarTime = this.FinalCalendarTime,
            Timestep = this.Timestep,
            UnitOfTime = this.UnitOfTime,
            RandomSeed = RandomSeed
        };
        return runConfig;
    }
    public event PropertyChangedEventHandler PropertyChanged;
    public String Guid { get; set; }

    private IModelSaveList _saveList;
    public IModelSaveList SaveList
    {
      get { return _saveList; }
      set
      {
        // The save list is compared by reference, so assigning an equal but distinct object still
        // raises the event.
        if (_saveList != value)
        {
          _saveList = value;
          PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SaveList"));
        }
      }
    }

    private String _Name = String.Empty;
    public String Name
    {
      get { return _Name; }
      set
      {
        // Strings are compared by value, so assigning the same text again raises nothing.
        if (_Name != value)
        {
          _Name = value;
          PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Name"));
        }
      }
    }

    private bool _savePeriod = false;
    

    /// <summary>
    /// Stays 0 by default, because the constructor never sets it.
    /// </summary>
    private double _InitialTime;

    public double InitialTime
    {
      get { return _InitialTime; }
      set
      {
        // This is an exact double comparison; setting NaN raises the event every time, since NaN
        // never equals itself.
        if (_InitialTime != value)
        {
          _InitialTime = value;
          PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("InitialTime"));
        }
      }
    }

    private double _FinalTime;

    public double FinalTime
    {
      get { return _FinalTime; }
      set
      {
        if (_FinalTime != value)
        {
          _FinalTime = value;
          PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FinalTime"));
        }
      }
    }

    private int? _RandomSeed;

    /// <summary>
    /// the Model Run Config can specify a seed for the simulator's random number generator's random seed. If NULL, no RNG seed is set in the simulator.
    /// </summary>
    public int? RandomSeed
    {
        get
        {
            return _RandomSeed;
        }
        set
        {
            // Nullable comparison: a change from null to 0 counts as a change and raises
            // RandomSeed.
            if (_RandomSeed != value)
            {
                _RandomSeed = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("RandomSeed"));
            }
        }
    }

    private Boolean _UsingCalendarTime = false;

    public Boolean UsingCalendarTime
    {
      get { return _UsingCalendarTime; }
      set
      {
        if (_UsingCalendarTime != value)
        {
          _UsingCalendarTime = value;
          PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("UsingCalendarTime"));
        }
      }
    }

    private DateTime _InitialCalendarTime;

    /// <summary>
    /// This setter does not enforce any order between the initial and final calendar times.
    /// </summary>
    public DateTime InitialCalendarTime
    {
      get { return _InitialCalendarTime; }
      set
      {
        if (_InitialCalendarTime != value)
        {
          _InitialCalendarTime = value;
          PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("InitialCalendarTime"));
        }
      }
    }

    private DateTime _FinalCalendarTime;

    public DateTime FinalCalendarTime
    {
      get { return _FinalCalendarTime; }
      set
      {
        if (_FinalCalendarTime != value)
        {
          _FinalCalendarTime = value;
          PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FinalCalendarTime"));
        }
      }
    }

    private double _Timestep;

    public double Timestep
    {
      get { return _Timestep; }
      set
      {
        if (_Timestep != value)
        {
          _Timestep = value;
          PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Timestep"));
        }
      }
    }
    Boolean _Enabled;

    public Boolean Enabled
    {
      get { return _Enabled; }
      set
      {
        if (_Enabled != value)
        {
          _Enabled = value;
          PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Enabled"));
        }
      }
    }

    private string _UnitOfTime;

    public string UnitOfTime
    {
      get { return _UnitOfTime; }
      set
      {
        if (_UnitOfTime != value)
        {
          _UnitOfTime = value;
          PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("UnitOfTime"));
        }
      }
    }

    private List<IModelDataNode> _DataSets;
    [System.ComponentModel.Browsable(false)]
    public List<IModelDataNode> Data
    {
      get { return _DataSets; }
      set
      {
        // The list is compared by reference, so replacing it raises the event, but adding items to
        // it does not.
        if (_DataSets != value)
        {
          _DataSets = value;
          PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DataSets"));
        }
      }
    }

    private List<IModelDataNode> _timeSerieDataSets;
    [System.ComponentModel.Browsable(false)]
    public List<IModelDataNode> TimeSeriesData
    {
      get { return _timeSerieDataSets; }
      set
      {
        // As with Data, only replacing the list raises the event.
        if (_timeSerieDataSets != value)
        {
          _timeSerieDataSets = value;
          PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("TimeSeriesDataSets"));
        }
      }
    }

    private Results.IModelAnalysisConfig _analysis;

    public Results.IModelAnalysisConfig Analysis
    {
      get { return _analysis; }
      set
      {
        if (_analysis != value)
        {
          _analysis = value;
          PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Analysis"));
        }
      }
    }

    public override string ToString()
    {
      // For example, a configuration named Run 1 gives ModelRunConfig : "Run 1".
      return GetType().Name + " : \"" + Name + "\"";
    }
  }
}
