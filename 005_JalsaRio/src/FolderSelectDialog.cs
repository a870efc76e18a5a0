namespace JalsaRio {
    using System.Windows.Forms;

    /// <summary>
    /// A folder picker with the members of a file dialog: Title, InitialDirectory, FileName.
    /// </summary>
    public class FolderSelectDialog {
        public string Title { get; set; }
        public string InitialDirectory { get; set; }
        public string FileName { get; private set; }

        /// <returns>True if the user picked a folder, which FileName then holds.</returns>
        public bool ShowDialog() {
            using (var dialog = new FolderBrowserDialog()) {
                dialog.Description = Title;
                dialog.SelectedPath = InitialDirectory ?? "";
                if (dialog.ShowDialog() != DialogResult.OK) {
                    return false;
                }
                FileName = dialog.SelectedPath;
                return true;
            }
        }//end ShowDialog
    }
}
