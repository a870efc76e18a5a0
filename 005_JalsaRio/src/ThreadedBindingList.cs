/*
 * Raises BindingList add-new and list-changed events through the synchronization context that was
 * current when the list was built, so bound controls are notified on that context's thread.
 */
namespace JalsaRio {
    using System.ComponentModel;
    using System.Threading;

    public class ThreadedBindingList<T> : BindingList<T> {
        /// <summary>
        /// Captured once at construction. It is null when the list is built on a thread without a
        /// context, and then events run directly on whichever thread changed the list.
        /// </summary>
        private SynchronizationContext synchronizationContext = SynchronizationContext.Current;

        protected override void OnAddingNew(AddingNewEventArgs e) {
            if (synchronizationContext == null) {
                this.BaseAddingNew(e);
            } else {
                // Send blocks until the handler has finished on the context thread.
                synchronizationContext.Send(delegate { this.BaseAddingNew(e); }, null);
            }
        }//end OnAddingNew

        private void BaseAddingNew(AddingNewEventArgs e) {
            base.OnAddingNew(e);
        }//end BaseAddingNew

        protected override void OnListChanged(ListChangedEventArgs e) {
            if (synchronizationContext == null) {
                this.BaseListChanged(e);
            } else {
                synchronizationContext.Send(delegate { this.BaseListChanged(e); }, null);
            }
        }//end OnListChanged

        private void BaseListChanged(ListChangedEventArgs e) {
            base.OnListChanged(e);
        }//end BaseListChanged

    }
}
