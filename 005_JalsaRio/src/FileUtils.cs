namespace JalsaRio {
    using System;
    using System.Collections.Generic;
    using System.Data.HashFunction.CRC;
    using System.Data.HashFunction.xxHash;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;

    /// <summary>
    /// Utilities relating to file handling and management.
    /// </summary>
    public static class FileUtils {
        /// <summary>
        /// Given a directory path, returns the directory if it exists, or else it checks the parent
        /// and repeats this process until reaching where it can check the parent directory
        /// (input "mkpath" -> "mkpath" -> "." -> ""). THIS FUNCTION WILL RETURN NULL if the given
        /// directory and all parent directories do not exist. Ex.: Input 'C:\Data\aaa\bb' will
        /// return 'C:\Data\aaa' if 'aaa' exists but 'bb' does not exist. Returns 'C:\Data\aaa\bb'
        /// if both 'aaa' and 'bb' exist.
        /// </summary>
        public static string ExistingDirOrParent(string dirPath) {
            // The loop ends either at an existing directory or when the path is used up; only
            // backslashes separate levels, so forward slashes are never stripped one level at a
            // time.
            while (!Directory.Exists(dirPath) && dirPath.Length > 0) {
                String[] pathParts = dirPath.Split('\\');
                // Drops the last level, e.g. 'C:\Data\aaa\bb' becomes 'C:\Data\aaa'. A name with
                // no backslash becomes "", which ends the loop and gives null.
                dirPath = String.Join("\\", pathParts.Take(pathParts.Length - 1));
            }
            if (dirPath.Length > 0) {
                return dirPath;
            } else {
                return null;
            }
        }//end ExistingDirOrParent

        #region File name normalization

        /// <pre>path is a nonempty directory path or file path.</pre>
        /// <post>Returns whether the path is valid for existing file system path checking
        /// only. This means it checks against the most relevant global rules (especially
        /// available for Windows) while being flexible on specific nit-picky rules such as
        /// file name periods, which can do little harm, and long file name paths, which are
        /// environment-configurable. Note: Under Windows, the Path class will automatically
        /// translate from slashes to backslashes, eliminate double backslashes, and translate
        /// relative paths into the current working directory, so these things should not be
        /// checked here.</post>
        public static bool IsValidPath(string path) {
            //In Path.GetFullPath(), this line also checks for certain additional path-breaking chars in the path
            string fullPath = "";
            try {
                // GetFullPath throws on null, empty or malformed input, so any such path counts as
                // invalid.
                fullPath = Path.GetFullPath(path);
            } catch (Exception) {
                return false;
            }

            //If a device path, remove its prefix. Then remove a leading drive letter.
            //No change otherwise.
            if (fullPath.StartsWith(@"\\.\") || fullPath.StartsWith(@"\\?\")) {
                // The prefix and the drive colon are removed first because ':' is in
                // GetInvalidFileNameChars and would otherwise fail every rooted path.
                fullPath = fullPath.Substring(4);
            }
            if (Regex.IsMatch(fullPath, @"\A[a-zA-Z]:")) {
                fullPath = fullPath.Substring(2);
            }

            char[] badChars = Path.GetInvalidFileNameChars();
            //Check all char sequences between delimeters
            foreach (string folderName in fullPath.Split('\\')) {
                // Each segment between backslashes is checked on its own; empty segments from a
                // UNC "\\server" start pass.
                if (folderName.Any(ch => badChars.Contains(ch))) {
                    return false;
                }
            }
            return true;
        }//end IsValidPath


        /// <summary>
        /// Removes invalid filename characters from a string so it can be used as a filename.
        /// </summary>
        /// <param name="nameStr">Name string, which will be used as a filename, to be cleaned.</param>
        /// <returns>Name string that has had any invalid filename characters replaced with underscores.</returns>
        public static string StringToValidFileName(string nameStr) {
            char[] invalidFilenameChars = Path.GetInvalidFileNameChars();
            StringBuilder newName = new StringBuilder();
            char prevChar = new char();
            if (nameStr == null) {
                nameStr = "";
            }
            foreach (char ch in nameStr) {
                // A run of invalid chars, or an invalid char right after an underscore, yields one
                // underscore: "a??b" and "a_?b" both become "a_b".
                if (invalidFilenameChars.Contains(ch)) {
                    if (prevChar != '_') {
                        newName.Append('_');
                        prevChar = '_';
                    }
                } else {
                    newName.Append(ch);
                    prevChar = ch;
                }
            }
            return newName.ToString();
        }//end StringToValidFileName

        #endregion

        /// <summary>
        /// Deletes all files in the given directory that have the given extension. Does
        /// not iterate through subfolders.
        /// </summary>
        public static void DeleteFilesOfType(string dirPath, string extension) {
            DirectoryInfo dirInfo = new DirectoryInfo(dirPath);
            //Path.getExtension returns the extension WITH the dot.
            foreach (FileInfo file in dirInfo.GetFiles("*." + extension)) {
                file.Delete();
            }
        }//end DeleteFilesOfType


        #region Loose files

        /// <summary>
        /// Returns the path unchanged if free. Otherwise trailing digits are stripped from the name
        /// and counting starts at 2: if "C:\out\log7.txt" exists, it tries "C:\out\log2.txt", then
        /// "log3.txt", until one is free.
        /// </summary>
        public static string FilePathToUniqueFilePath(string filePath) {
            if (!File.Exists(filePath)) {
                return filePath;
            }
            var fi = new FileInfo(filePath);
            string dirPath = fi.DirectoryName;
            string ext = fi.Extension;
            string fileName = fi.Name.Remove(fi.Name.Length - ext.Length);
            // An all-digit name shrinks to "", giving "2.txt" and so on.
            while (fileName.Length > 0 && Char.IsDigit(fileName[fileName.Length - 1])) {
                fileName = fileName.Remove(fileName.Length - 1);
            }
            int x = 2;
            while (File.Exists(filePath)) {
                filePath = $@"{dirPath}\{fileName}{x}{ext}";
                x++;
            }
            return filePath;
        }//end FilePathToUniqueFilePath


        /// <returns>True if can't write due to IO error, else false.</returns>
        public static bool IsFileLocked(FileInfo file) {
            FileStream stream = null;
            try {
                // FileNotFoundException is an IOException, so a missing file also reports true.
                // UnauthorizedAccessException is not caught and reaches the caller.
                stream = file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
            } catch (IOException) {
                //the file is unavailable because it is:
                //still being written to
                //or being processed by another thread
                //or does not exist (has already been processed)
                return true;
            } finally {
                stream?.Close();
            }
            return false;
        }//end IsFileLocked


        /// <summary>
        /// Both arguments must be absolute for Uri. Example: "C:\a\b\c.txt" under "C:\a" gives
        /// ".\b\c.txt"; a file outside the folder gives ".\..\" forms.
        /// </summary>
        public static string GetRelativePath(string filePath, string folder) {
            try {
                //FGo through URIs - From StackOverflow:
                //http://stackoverflow.com/questions/703281/getting-path-relative-to-the-current-working-directory
                var uri1 = new Uri(filePath);
                // Without the trailing separator Uri treats the folder's last segment as a file
                // and makes the path relative to its parent.
                if (!folder.EndsWith(Path.DirectorySeparatorChar.ToString())) {
                    folder = folder + Path.DirectorySeparatorChar;
                }
                var uri2 = new Uri(folder);
                //Uri can't figure for backslashes, and always inserts forward slashes,
                //so TWO modifications are needed for the desired output
                var relativePath = Uri.UnescapeDataString(uri2.MakeRelativeUri(uri1).ToString().Replace('/', Path.DirectorySeparatorChar));
                return ".\\" + relativePath;
            } catch (Exception) {
                //if it's already a relative path, the above block will fail
            }
            // Reached when Uri construction throws, e.g. for a relative path or a null folder; the
            // input comes back unchanged.
            return filePath;
        }//end GetRelativePath


        public static string GetRelativePathOrAbsolute(string filePath, string parentFolder) {
            if (string.IsNullOrEmpty(parentFolder)) {
                return filePath;
            }
            // Only paths that start with parentFolder are made relative; the comparison is
            // case-sensitive.
            if (!filePath.StartsWith(parentFolder)) {
                return filePath;
            }
            return GetRelativePath(filePath, parentFolder);
        }//end GetRelativePathOrAbsolute


        public static string GetAbsolutePath(string filePath, string parentFolder) {
            // Reverses GetRelativePathOrAbsolute: ".\b\c.txt" with "C:\a" becomes "C:\a\b\c.txt",
            // GetFullPath resolving the ".\".
            if (string.IsNullOrEmpty(parentFolder) || Path.IsPathRooted(filePath)) {
                return filePath;
            }
            return Path.GetFullPath(Path.Combine(parentFolder, filePath));
        }//end GetAbsolutePath


        public static void DirectoryCopy(
            string sourceDirName,
            string destDirName,
            bool copySubDirs
        ) {
            // Get the subdirectories for the specified directory.
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);

            if (!dir.Exists) {
                throw new DirectoryNotFoundException("Source directory does not exist or could not be found: "
                    + sourceDirName);
            }

            // Subdirectories are listed before the destination is created, so a destination inside
            // the source is not in this level's list.
            DirectoryInfo[] dirs = dir.GetDirectories();

            // If the destination directory doesn't exist, create it.
            Directory.CreateDirectory(destDirName);

            // Get the files in the directory and copy them to the new location.
            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files) {
                string temppath = Path.Combine(destDirName, file.Name);
                // overwrite is false, so an existing destination file throws IOException and
                // leaves the copy partly done.
                file.CopyTo(temppath, false);
            }

            // If copying subdirectories, copy them and their contents to new location.
            if (copySubDirs) {
                foreach (DirectoryInfo subdir in dirs) {
                    string temppath = Path.Combine(destDirName, subdir.Name);
                    DirectoryCopy(subdir.FullName, temppath, copySubDirs);
                }
            }
        }//end DirectoryCopy


        public static string AppendTimeStamp(string fileName) {
            // Any directory part of fileName is dropped. "report.txt" becomes "report" plus 17
            // digits down to milliseconds plus ".txt".
            return Path.GetFileNameWithoutExtension(fileName) + DateTime.Now.ToString("yyyyMMddHHmmssfff") + Path.GetExtension(fileName);
        }//end AppendTimeStamp


        public static string GetSha256(string filePath) {
            string hashValue;
            try {
                using (var stream = File.OpenRead(filePath)) {
                    using (SHA256 sha = SHA256.Create()) {
                        stream.Position = 0;
                        hashValue = BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
                    }
                }
            } catch (IOException) {
                // On read or access failure a fresh random GUID is returned, so two failed files
                // never produce equal values.
                hashValue = Guid.NewGuid().ToString();
            } catch (UnauthorizedAccessException) {
                hashValue = Guid.NewGuid().ToString();
            }
            return hashValue;
        }//end GetSha256


        public static string GetXxHash(string filePath) {
            string hashValue;
            try {
                using (var stream = File.OpenRead(filePath)) {
                    // Gives 8 bytes, i.e. 16 lowercase hex characters.
                    var config = new xxHashConfig {
                        HashSizeInBits = 64
                    };
                    var xxHash = xxHashFactory.Instance.Create(config);
                    stream.Position = 0;
                    hashValue = BitConverter.ToString(xxHash.ComputeHash(stream).Hash).Replace("-", "").ToLowerInvariant();
                }
            } catch (IOException) {
                hashValue = Guid.NewGuid().ToString();
            } catch (UnauthorizedAccessException) {
                hashValue = Guid.NewGuid().ToString();
            }
            return hashValue;
        }//end GetXxHash


        public static string GetCrcHash(string filePath) {
            string hashValue;
            try {
                using (var stream = File.OpenRead(filePath)) {
                    var crc = CRCFactory.Instance.Create();
                    stream.Position = 0;
                    hashValue = BitConverter.ToString(crc.ComputeHash(stream).Hash).Replace("-", "").ToLowerInvariant();
                }
            } catch (IOException) {
                hashValue = Guid.NewGuid().ToString();
            } catch (UnauthorizedAccessException) {
                hashValue = Guid.NewGuid().ToString();
            }
            return hashValue;
        }//end GetCrcHash


        public static void DeleteFile(string filepath) {
            if (File.Exists(filepath)) {
                File.Delete(filepath);
            }
        }//end DeleteFile


        public static void CopyFolder(string sourceDirectory, string targetDirectory) {
            DirectoryInfo diSource = new DirectoryInfo(sourceDirectory);
            DirectoryInfo diTarget = new DirectoryInfo(targetDirectory);

            CopyAll(diSource, diTarget);
        }//end CopyFolder


        /// <summary>
        /// Unlike DirectoryCopy, existing files are overwritten and subfolders are always copied.
        /// The source must exist, or GetFiles throws.
        /// </summary>
        public static void CopyAll(DirectoryInfo source, DirectoryInfo target) {
            Directory.CreateDirectory(target.FullName);

            // Copy each file into the new directory.
            foreach (FileInfo fi in source.GetFiles()) {
                fi.CopyTo(Path.Combine(target.FullName, fi.Name), true);

            }

            // Copy each subdirectory using recursion.
            foreach (DirectoryInfo diSourceSubDir in source.GetDirectories()) {
                DirectoryInfo nextTargetSubDir =
                    target.CreateSubdirectory(diSourceSubDir.Name);
                CopyAll(diSourceSubDir, nextTargetSubDir);
            }
        }//end CopyAll


        public static string ShowFolderSelectDialog(string title, string initialDir) {
            var dialog = new FolderSelectDialog();
            dialog.Title = title;
            dialog.InitialDirectory = initialDir;
            // A false result from ShowDialog maps to null; callers must check for it.
            if (!dialog.ShowDialog()) {
                return null;
            }
            return dialog.FileName;
        }//end ShowFolderSelectDialog


        #endregion
    }
}
