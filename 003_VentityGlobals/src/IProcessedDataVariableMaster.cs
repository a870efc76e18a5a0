using System;

namespace VentityGlobals
{
    /// <summary>
    /// An interface that allows access to the entity index and symbol index casts of the base IDataEntity class
    /// </summary>
    public interface IProcessedDataVariableMaster
    {
        /// <summary>
        /// Property which determines the size of ValueList
        /// </summary>
        Int32 Count { get; set; }
    }
}
