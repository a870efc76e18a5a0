/*
 * Ties one named, Guid-identified data set file to a settable list of entity types from that file.
 */
using System;
using System.Collections.Generic;

namespace VentityGlobals.CommonModelStructure
{
    public interface IModelDataFileEntityTypes
    {
        string Name { get; set; }

        string Guid { get; set; }

        IModelDataSetFile File { get; set; }

        List<IEntityTypeFromFile> EntityTypes { get; set; }
    }
}
