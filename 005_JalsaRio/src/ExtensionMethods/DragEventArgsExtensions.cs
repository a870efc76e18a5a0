using System.Windows.Forms;

namespace JalsaRio.ExtensionMethods
{
	/// <summary>
	/// Extensions for the DragEventArgs class to make query the drag drop key modifiers easier.
	/// </summary>
	public static class DragEventArgsExtensions
	{
		/// <summary>
		/// Returns true of the keystate of the drag drop contains the ALT key.
		/// </summary>
		/// <param name="args"></param>
		public static bool Alt(this DragEventArgs args)
		{
			// KeyState bit 32 is ALT, 8 is CTRL and 4 is SHIFT; the low bits are mouse buttons.
			return (args.KeyState & 32) != 0;
		}

        /// <summary>
        /// Returns true of the keystate of the drag drop contains the CONTROL key.
        /// </summary>
        /// <param name="args"></param>
        public static bool Control(this DragEventArgs args)
		{
			return (args.KeyState & 8) != 0;
		}

        /// <summary>
        /// Returns true of the keystate of the drag drop contains the SHIFT key.
        /// </summary>
        /// <param name="args"></param>
        public static bool Shift(this DragEventArgs args)
		{
			return (args.KeyState & 4) != 0;
		}
	}
}
