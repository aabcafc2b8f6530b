using System;
using System.IO;

namespace telrara.Common
{
    /// <summary>
    /// Resolves paths of two roots:
    /// • the application directory, holding the program and the resources
    /// that ship with it;
    /// • the per-user data directory, holding what is written while the
    /// program runs.
    /// </summary>
    public static class AppPaths
    {
        /// <summary>
        /// The working directory: the directory holding the application binaries (ending with a separator).
        /// </summary>
        public static string BaseDirectory => AppContext.BaseDirectory; // executing directory

        /// <summary>
        /// The working directory without the trailing separator.
        /// </summary>
        public static string BaseDirectoryTrimmed =>
            BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

        /// <summary>
        /// The name of the process image, without the extension (directory-safe).
        /// </summary>
        public static string ApplicationName => Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.FriendlyName);

        /// <summary>
        /// Path inside the application directory. Accepts either separator in
        /// the arguments -- portable subpaths may be written either way.
        /// </summary>
        public static string FromBaseDirectory(params string[] parts) => Combine(BaseDirectory, parts);

        /// <summary>
        /// The per-user data directory: <c>%AppData%\&lt;image name&gt;</c>.
        /// Created on access.
        /// </summary>
        public static string UserDataDirectory
        {
            get
            {
                // SpecialFolderOption.Create makes sure the AppData root exists before the
                // image-name folder is appended.
                string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), ApplicationName);
                // Each read of the property creates the folder, and does nothing if it already
                // exists, so callers can write there at once.
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        /// <summary>
        /// Path inside the per-user data directory.
        /// </summary>
        public static string FromUserData(params string[] parts)
        {
            string path = Combine(UserDataDirectory, parts);
            // Only the parent is created, because the last part is taken as a file name. For
            // example, FromUserData("logs/run.txt") creates the logs folder but not run.txt.
            string parent = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(parent))
            {
                Directory.CreateDirectory(parent);
            }

            return path;
        }

        /// <summary>
        /// A directory inside the per-user data directory, created on access
        /// (for the last path part that is a directory).
        /// </summary>
        public static string UserDataFolder(params string[] parts)
        {
            // Here every part, including the last, is taken as a directory and created.
            string folder = Combine(UserDataDirectory, parts);
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Maps all separators onto the platform separator so that printed
        /// paths look native to the running OS.
        /// </summary>
        public static string Normalize(string path)
        {
            // Null and empty input are returned unchanged.
            if (string.IsNullOrEmpty(path))
            {
                return path;
            }

            // Only the foreign separator is replaced: '/' becomes '\' on Windows, and '\' becomes
            // '/' on Unix.
            foreach (char separator in SEPARATORS)
            {
                if (separator != Path.DirectorySeparatorChar)
                {
                    path = path.Replace(separator, Path.DirectorySeparatorChar);
                }
            }

            return path;
        }

        private static string Combine(string root, string[] parts)
        {
            string path = root;
            // If parts is null or every part is empty, the result is the root itself; for
            // BaseDirectory that keeps the trailing separator.
            if (parts == null)
            {
                return path;
            }

            foreach (string part in parts)
            {
                if (string.IsNullOrEmpty(part))
                {
                    continue;
                }

                // Splitting by hand keeps Path.Combine's rooted-path rule (a
                // rooted part would discard the accumulated path) from misfiring
                // on parts that use a foreign separator.
                foreach (string piece in part.Split(SEPARATORS))
                {
                    // Empty pieces come from doubled, leading or trailing separators. They are
                    // skipped, so "/a//b/" adds just a and b under the root.
                    if (piece.Length > 0)
                    {
                        path = Path.Combine(path, piece);
                    }
                }
            }

            return path;
        }

        private static readonly char[] SEPARATORS = new[] { '\\', '/' };
    }
}
