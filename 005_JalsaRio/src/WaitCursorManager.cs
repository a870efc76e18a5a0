/*
 * Shows the wait cursor on a control while the object lives and restores the earlier cursor on
 * disposal, which suits a using block.
 */
using System;
using System.Windows.Forms;

namespace JalsaRio {
    public sealed class WaitCursorManager : IDisposable {
        private readonly Control _owner;
        private readonly Cursor _origCursor;
        private bool _disposed;

        public WaitCursorManager(Control owner) {
            _owner = owner;
            _origCursor = owner.Cursor;
            owner.Cursor = Cursors.WaitCursor;
        }

        public void Dispose() {
            // The flag makes repeated Dispose calls do nothing.
            if (!_disposed) {
                _owner.Cursor = _origCursor;
                _disposed = true;
            }
        }
    }
}
