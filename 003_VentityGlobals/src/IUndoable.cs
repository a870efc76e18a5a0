/*
 * An undoable model edit: Do and Undo each return change descriptors, and IUndoableInfo adds a
 * description and which checks to rerun.
 */
using System.Collections.Generic;

namespace VentityGlobals
{
    public interface IUndoable : IUndoableInfo
    {
        IEnumerable<IModelChangeDescriptor> Do();
        IEnumerable<IModelChangeDescriptor> Undo();
    }

    public interface IUndoableInfo
    {
        string Description { get; }

        bool ShouldCheckWholeModel { get; }

        bool ShouldCheckUnits { get; }
    }
}
