/*
 * Tests write access to a folder by actually creating a file there rather than by reading
 * permissions.
 */
using System;
using System.IO;

namespace telrara.Helpers
{
    public static class FileSystemHelper
    {
        /// <summary>
        /// Можно ли создавать файлы в папке: проверяется созданием и удалением пробного файла.
        /// </summary>
        public static bool HasFolderWritePermission(string destDir)
        {
            if (string.IsNullOrEmpty(destDir) || !Directory.Exists(destDir)) return false;
            try
            {
                string probe = Path.Combine(destDir, Path.GetRandomFileName());
                // CreateNew with a random name fails instead of touching an existing file, and
                // DeleteOnClose removes the probe when the empty using block disposes the stream.
                // Any exception, such as access denied, yields false.
                using (new FileStream(probe, FileMode.CreateNew, FileAccess.Write, FileShare.None, 1, FileOptions.DeleteOnClose)) { }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
