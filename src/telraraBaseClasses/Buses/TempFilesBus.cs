using System;
using System.Collections.Generic;
using System.IO;


/// <summary>
/// Пространство имен шин данных программы.
/// </summary>
namespace telrara.Buses
{
    /// <summary>
    /// Статический объект - шина данных, предназначенная для хранения и удаления временных файлов.<br/>
    /// <c>GetTempFileName(filename)</c> позволяет получить путь во временной папке с заданным именем и расширением,
    /// если программе, работающей с файлом, требуется определённое расширение.
    /// </summary>
    public static class TempFilesBus
    {
        /// <summary>
        /// Создать временный файл и получить его имя.
        /// </summary>
        public static string GetTempFileName()
        {
            // Path.GetTempFileName creates an empty file on disk; it is recorded so
            // DeleteTempFiles can remove it.
            string tmpName = Path.GetTempFileName();
            tmpNames.Add(tmpName);

            return tmpName;
        }

        /// <summary>
        /// Получить имя временного файла с указанным именем во временной папке.
        /// </summary>
        public static string GetTempFileName(string filename)
        {
            // No file is created here. For example, "a.csv" yields GetTempPath() followed by
            // "a.csv". The same name always gives the same path and is recorded again.
            string tmpName = TempFilesBus.tempPath + filename;
            tmpNames.Add(tmpName);

            return tmpName;
        }

        /// <summary>
        /// Удалить все созданные ранее временные файлы.
        /// </summary>
        public static void DeleteTempFiles()
        {
            // Files that cannot be deleted are skipped silently. The list is never cleared, so a
            // later call retries them.
            foreach (string tmpName in tmpNames)
            {
                try
                {
                    if (File.Exists(tmpName)) File.Delete(tmpName);
                }
                catch (Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// Активные используемые файлы. 
        /// </summary>
        private static readonly List<string> tmpNames = [];
        /// <summary>
        /// The temp folder path is read once, when the class is first used.
        /// </summary>
        private static readonly string tempPath = Path.GetTempPath();
    }
}
