using System;
using System.Collections.Generic;

namespace VentityGlobals.CommonModelStructure
{
    /// <summary>
    /// A definition of a set of entity (and field names) that should be saved when running a model
    /// </summary>
    public interface IModelSaveList : ICloneable
    {
        /// <summary>
        /// Gets or sets the name of this saved list
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Gets the item the Ids
        /// </summary>
        string Guid { get; }

        /// <summary>
        /// Gets the version number
        /// </summary>
        int Version { get; }

        /// <summary>
        /// Gets and sets the save interval in the save list..
        /// </summary>
        double SaveStep { get; set; }


        /// <summary>
        /// Gets a value indicating whether this SaveList should be inclusive: Save everything except items specified in List, or exclusive - only save items specified in list
        /// </summary>
        bool Inclusive { get; }

        /// <summary>
        /// gets or sets indicating whether this save list to save macro variables.
        /// </summary>
        bool SaveMacroVariables
        {
            // When true, macro variables are saved as well.
            get; set;
        }

        /// <summary>
        /// Call this after an item changes, since the list alone does not see changes made inside
        /// its items.
        /// </summary>
        void NotifyItemChanged();

        /// <summary>
        /// The entries named in the list; whether they are included or left out depends on
        /// Inclusive.
        /// </summary>
        IList<IModelSaveListItem> Items { get; }
    }
}
