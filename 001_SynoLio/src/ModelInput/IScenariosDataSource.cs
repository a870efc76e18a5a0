/*
 * A set of data sources added by format and location, with a scenario name and a more-remaining
 * flag.
 */
using System.Collections.Generic;


namespace SynoLio.ModelInput
{
    public interface IScenariosDataSource
    {
        ICollection<IDataSource> DataSources { get; }
        void AddSource(DataSourceFormat format, string location);
        string GetScenarioName();
        bool HasMore { get;  }
    }
}
