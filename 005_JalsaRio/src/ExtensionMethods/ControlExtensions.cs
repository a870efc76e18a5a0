using System;
using System.Windows.Forms;

namespace JalsaRio.ExtensionMethods
{
    /// <summary>
    /// Various useful extension methods
    /// </summary>
    public static class ControlExtensions
    {
        /// <summary>
        /// Invoke Control delegate on UI thread if required
        /// </summary>
        /// <param name="control"></param>
        /// <param name="action">Action to invoke on UI thread</param>
		[System.Diagnostics.DebuggerStepThrough]
		public static void Invoke(this Control control, MethodInvoker action)
		{
			// Control.Invoke(Delegate) is an instance method, so it is chosen before this
			// extension and the call does not recurse.
			control.Invoke(action);
		}

		/// <summary>
		/// Safely invoke a Control delegate on the UI thread, if required
		/// </summary>
		/// <param name="control"></param>
		/// <param name="action">Action to invoke on UI thread</param>
		[System.Diagnostics.DebuggerStepThrough]
		public static void InvokeIfRequired(this Control control, MethodInvoker action)
        {
			// Returns without running the action when the control or its parent is being torn
			// down, since invoking on a disposed handle throws.
			if (control.Disposing ||
				control.IsDisposed || 
				(control.Parent?.Disposing ?? false) ||
				(control.Parent?.IsDisposed ?? false))
			{
				return;
			}

			if (control.InvokeRequired)
            {
				// Blocks until the UI thread has run the action, so calling this from the UI
				// thread's own wait would deadlock.
				control.Invoke(action);
				return;
            }

            action();
        }

		/// <summary>
		/// Async version of InvokeIfRequired.
		/// </summary>
		/// <param name="control"></param>
		/// <param name="action">Action to invoke on UI thread</param>
		[System.Diagnostics.DebuggerStepThrough]
		public static void BeginInvokeIfRequired(this Control control, MethodInvoker action)
		{
			// The same dispose guard as InvokeIfRequired; the action is then dropped silently.
			if (control.Disposing || control.IsDisposed || control.Parent?.Disposing == true || control.Parent?.IsDisposed == true)
			{
				return;
			}

			if (control.InvokeRequired)
			{
				// Returns at once; the action runs later, so the control may be disposed by the
				// time it runs.
				control.BeginInvoke(action);
				return;
			}

			// On the UI thread the action runs at once, and by the time this method returns it has
			// finished.
			action();
		}

		/// <summary>
		/// Returns true if the Control is being hosted in a designer.
		/// </summary>
		/// <param name="control"></param>
		public static bool IsDesignerHosted(this Control control)
		{
			if (control == null)
			{
				return false;
			}

			// this is enough to check the control being tested
			if (control.Site != null && control.Site.DesignMode)
			{
				return true;
			}

			// still not 100% certain, so it might be one level up, so check that control too
			return IsDesignerHosted(control.Parent);
		}
	}
}
