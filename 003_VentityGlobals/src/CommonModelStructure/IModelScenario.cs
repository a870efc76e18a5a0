/*
 * A scenario record with id, name, run date, file path, and visibility and loaded flags, raising
 * property change notifications.
 */
using System;
using System.ComponentModel;

namespace VentityGlobals.CommonModelStructure
{
    public interface IModelScenario : INotifyPropertyChanged
    {
        string UniqueId { get; set; }

        string Name { get; set; }

        DateTime DateRun { get; set; }

        string FilePath { get; set; }

        bool Visibility { get; set; }

        bool IsLoaded { get; set; }
    }
}
