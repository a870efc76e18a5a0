namespace JalsaRio {
    using System.Drawing;
    using System.Windows.Forms;
    using JalsaRio.Storable;

    /// <summary>
    /// Utilities relating to the handling/management of Forms and their Regions
    /// </summary>
    public static class FormUtils {

        /// <summary>
        /// Move a window if necessary to be entirely contained within the current
        /// visible screen region.
        /// </summary>
        /// <pre>window is the form to relocate.</pre>
        public static void EnsureFullyOnScreen(Form window) {
            // The working area excludes the taskbar on the screen holding most of the form.
            var screenBounds = Screen.GetWorkingArea(window);
            var formBounds = window.DesktopBounds;
            // Size is clamped before position, so the position rules below always have room to fit
            // the form.
            if (formBounds.Width > screenBounds.Width) {
                formBounds.Width = screenBounds.Width;
            }
            if (formBounds.Height > screenBounds.Height) {
                formBounds.Height = screenBounds.Height;
            }
            if (formBounds.X < screenBounds.X) {
                formBounds.X = screenBounds.X;
            } else if (formBounds.X + formBounds.Width > screenBounds.X + screenBounds.Width) {
                // Pulls the form left so its right edge meets the screen edge: screen X 0, width
                // 1920, form X 1800, width 400 gives X 1520.
                formBounds.X = screenBounds.X + screenBounds.Width - formBounds.Width;
            }
            if (formBounds.Y < screenBounds.Y) {
                formBounds.Y = screenBounds.Y;
            } else if (formBounds.Y + formBounds.Height > screenBounds.Y + screenBounds.Height) {
                formBounds.Y = screenBounds.Y + screenBounds.Height - formBounds.Height;
            }
            window.DesktopBounds = formBounds;
        }//end EnsureFullyOnScreen

        static readonly string POSX_KEY = "PosX";
        static readonly string POSY_KEY = "PosY";
        static readonly string WIDTH_KEY = "Width";
        static readonly string HEIGHT_KEY = "Height";
        static readonly string MAXED_KEY = "Maximized";

        /// <summary>
        /// Store form size and position in a StorableMap. Use with PositionFromSettings to
        /// position two forms in the same spot.
        /// </summary>
        public static void StoreSizeAndPosition(Form window, StorableMap prefsMap) {
            prefsMap.PutBool(MAXED_KEY, window.WindowState == FormWindowState.Maximized);
            // A maximized form reports its maximized bounds, so the earlier normal bounds are
            // kept; they are written while maximized only when none are stored yet.
            if (window.WindowState != FormWindowState.Maximized || !prefsMap.KeyExists(POSX_KEY)) {
                var loc = window.DesktopBounds;
                prefsMap.PutInt(POSX_KEY, loc.X);
                prefsMap.PutInt(POSY_KEY, loc.Y);
                prefsMap.PutInt(WIDTH_KEY, loc.Width);
                prefsMap.PutInt(HEIGHT_KEY, loc.Height);
            }
        }//end StoreSizeAndPosition


        public static void PositionFromSettings(Form window, StorableMap prefsMap) {
            // The keys are shared, so one map holds the layout of one form.
            if (prefsMap.KeyExists(POSX_KEY)) {
                window.DesktopBounds = new Rectangle(
                    prefsMap.GetInt(POSX_KEY),
                    prefsMap.GetInt(POSY_KEY),
                    prefsMap.GetInt(WIDTH_KEY),
                    prefsMap.GetInt(HEIGHT_KEY));
            }
            // Stored bounds may come from a screen that is gone, so they are clamped before use.
            FormUtils.EnsureFullyOnScreen(window);
            if (prefsMap.KeyExists(MAXED_KEY) && prefsMap.GetBool(MAXED_KEY)) {
                // Maximizing last keeps the restored normal bounds as the size to return to on
                // un-maximize.
                window.WindowState = FormWindowState.Maximized;
            }
        }//end PositionFromSettings

    }
}
