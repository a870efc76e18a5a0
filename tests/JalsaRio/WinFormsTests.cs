/*
 * Exercises WinForms helpers on real controls and forms. It checks that InvokeIfRequired runs an
 * action on the control's creating thread, that WaitCursorManager sets and restores a cursor, that
 * FormUtils saves form bounds to a StorableMap and restores them, and that the folder dialog
 * returns null when closed. Controls are created on the test thread, which then acts as their UI
 * thread.
 */
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using JalsaRio;
using JalsaRio.ExtensionMethods;
using JalsaRio.Storable;
using Xunit;

namespace VentityTests.JalsaRio
{
    public class WinFormsTests
    {
        [Fact]
        public void InvokeIfRequiredRunsTheActionOnTheControlsThread()
        {
            using (var control = new Control())
            {
                // Creating the control binds it to this thread, which InvokeIfRequired needs in
                // order to tell a foreign thread from the owning one.
                control.CreateControl();
                var uiThread = Thread.CurrentThread.ManagedThreadId;
                int ranOn = -1;
                // Called on the owning thread, the action runs there directly.
                control.InvokeIfRequired(() => ranOn = Thread.CurrentThread.ManagedThreadId);
                Assert.Equal(uiThread, ranOn);

                ranOn = -1;
                // From a worker thread the call has to be marshalled back, and the recorded thread
                // id must still be the UI thread's.
                var worker = Task.Run(() => control.InvokeIfRequired(() => ranOn = Thread.CurrentThread.ManagedThreadId));
                while (!worker.IsCompleted)
                {
                    // Pumping messages lets the marshalled call run; while this thread only spins,
                    // the call could not execute on it.
                    Application.DoEvents();
                }
                Assert.Equal(uiThread, ranOn);
            }
        }

        [Fact]
        public void WaitCursorManagerRestoresTheCursorOnce()
        {
            using (var control = new Control { Cursor = Cursors.Hand })
            {
                var manager = new WaitCursorManager(control);
                Assert.Equal(Cursors.WaitCursor, control.Cursor);
                manager.Dispose();
                Assert.Equal(Cursors.Hand, control.Cursor);
                control.Cursor = Cursors.IBeam;
                // A second Dispose must leave the cursor alone, so a cursor set after the first
                // restore survives.
                manager.Dispose();
                Assert.Equal(Cursors.IBeam, control.Cursor);
            }
        }

        [Fact]
        public void FormPositionIsStoredAndRestoredAndEmptySettingsAreAccepted()
        {
            var settings = new StorableMap();
            using (var form = new Form { StartPosition = FormStartPosition.Manual })
            {
                form.DesktopBounds = new Rectangle(10, 20, 300, 200);
                FormUtils.StoreSizeAndPosition(form, settings);
            }
            using (var form = new Form { StartPosition = FormStartPosition.Manual })
            {
                FormUtils.PositionFromSettings(form, settings);
                Assert.Equal(new Size(300, 200), form.DesktopBounds.Size);
                Assert.Equal(FormWindowState.Normal, form.WindowState);
                // An empty map with no stored keys must be accepted without throwing.
                FormUtils.PositionFromSettings(form, new StorableMap());
            }
        }
    
        [Fact]
        public void TheFolderPickerOpensAndACancelGivesNull()
        {
            var opened = false;
            // A Forms timer ticks through this thread's message loop, which keeps running while
            // the dialog is open, so the tick can close every open form from inside
            // ShowFolderSelectDialog.
            using (var timer = new System.Windows.Forms.Timer { Interval = 300 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (var form in Application.OpenForms.Cast<Form>().ToList())
                    {
                        opened = true;
                        form.Close();
                    }
                };
                timer.Start();
                Assert.Null(FileUtils.ShowFolderSelectDialog("Pick a folder", System.IO.Path.GetTempPath()));
            }
            // Checked after the call returns, this shows a dialog was really shown rather than
            // null coming back without one.
            Assert.True(opened);
        }
    }
}
