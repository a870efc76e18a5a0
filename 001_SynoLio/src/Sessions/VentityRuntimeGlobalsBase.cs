using SynoLio.Entity;
using System.Collections.Generic;

namespace SynoLio.Sessions
{
    /// <summary>
    /// Contains two key dictionaries.
    /// 1) A dictionary used to create all of the entities at runtime. The key for the dictionary
    ///    contains the name of entity type. The convention is that the entity type name is also
    ///    the name of the class that will be instantiated at runtime. The value for the dictionary
    ///    contains a class that has information about the entity and about how to create objects
    ///    of that particular type.
    /// 2) A dictionary that indicates the next entity index for a particular entity type. Entity
    ///    names are registered and given an integer index indentifier based on the entity type.
    ///    The key is the entity type and the value is the next index for that particular entity
    ///    type. At runtime, we need really want to use small integer indexes for storing and
    ///    retrieving entity variables and this helps with that.
    /// </summary>
    public class VentityRuntimeGlobalsBase 
    {
        /// <summary>
        /// EntityTypeIndices is not created here and stays null until assigned.
        /// </summary>
        public VentityRuntimeGlobalsBase()
        {
            EntityTypeInfoDictionary = new Dictionary<string, VE_EntityTypeInformationBase>();
        }

        public Dictionary<string, VE_EntityTypeInformationBase> EntityTypeInfoDictionary { get; set; }

        public Dictionary<string, int> EntityTypeIndices { get; set; }

    }
}
