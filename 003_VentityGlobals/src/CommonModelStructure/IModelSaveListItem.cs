using System;

namespace VentityGlobals.CommonModelStructure
{
    /// <summary>
    ///  The model save list item.
    /// </summary>
    public interface IModelSaveListItem : ICloneable
    {
        /// <summary>
        /// Gets or sets a value indicating whether this model save list item is enabled.
        /// </summary>
        bool Enabled { get; set; }

        /// <summary>
        /// Gets the full field name.
        /// </summary>
        string FullFieldName { get; }

        /// <summary>
        /// Gets or sets the entity name.
        /// </summary>
        string EntityName { get; set; }

        /// <summary>
        /// Gets or sets the field name.
        /// </summary>
        string FieldName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the simulation should finalise at the final time.
        /// </summary>
        /// <remarks>This is important as the FinalTime is an inclusive time, so in Ventity it will calculate the stock value 
        /// at the final time rather than defining the stock value at the final time as per Powersim, AnyLogic and Stella. To 
        /// fix this we only include finalising at the final time when this is false. This option effectively just truncates 
        /// timeSteps that are greater that the final time.</remarks>
        bool FinalTime { get; set; }

        /// <summary>
        /// Gets or sets the start time.
        /// </summary>
        int? StartTime { get; set; }

        /// <summary>
        /// Gets or sets the end time.
        /// </summary>
        int? EndTime { get; set; }

        /// <summary>
        /// Gets or sets the interval.
        /// </summary>
        int? Interval { get; set; }
    }
}
