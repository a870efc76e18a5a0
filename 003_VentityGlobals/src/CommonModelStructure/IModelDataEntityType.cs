/*
 * Ties a named, Guid-identified entity type tree node to a settable list of data set files.
 */
using System;
using System.Collections.Generic;

namespace VentityGlobals.CommonModelStructure
{
    public interface IModelDataEntityType
    {
        string Name { get; set; }

        string Guid { get; set; }

        IModelTreeNode EntityType { get; set; }

        List<IModelDataSetFile> Files { get; set; }
    }   
}
