using System;

namespace VentityGlobals
{
    /// <summary>
    /// An interface for entity keys. Entity keys identify a single entity of a given entity type. The only way to 
    /// increase the uniqueness of an entity key is with the optional 'extra' keys associated with each entity type.
    /// </summary>
    public interface IEntityKey
    {        
        /// <summary>
        /// The 'Name' Key
        /// </summary>
        string Name { get; set; }
        /// <summary>
        /// The 'UID' Key
        /// </summary>
        UInt32 UId { get; set; }
        /// <summary>
        /// The 'Time' Key for this entity for input data with regular time slices
        /// </summary>
        Double? Time { get; set; }
        /// <summary>
        /// The 'Date and Time' Key for this entity for input data with irregular time slices
        /// </summary>
        DateTime? CalendarTime { get; set; }
    }
}
