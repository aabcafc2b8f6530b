using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Resources;

namespace categories.BIM
{
    /// <summary>
    /// Снимки экрана категорий помещений, встроенные в проект как ресурсы
    /// и используемые в BCF-файлах как snapshot темы BCF.
    /// </summary>
    public static class BcfCategorySnapshots
    {
        /// <summary>
        /// Соответствие кодов категорий файлам ресурсов-снимков (пак. URI вида
        /// pack://application:,,,/categoriesBaseClasses;component/Images/&lt;файл&gt;).
        /// </summary>
        private static readonly Dictionary<string, string> ResourceFileByCategory =
            new Dictionary<string, string>
            {
                {"А", "rcA.png"},
                {"Б", "rcB.png"},
                {"В1", "rcV1.png"},
                {"В2", "rcV2.png"},
                {"В3", "rcV3.png"},
                {"В4", "rcV4.png"},
                {"Г", "rcG.png"},
                {"Д", "rcD.png"}
            };

        /// <summary>Снимок, используемый при неизвестной или не заданной категории.</summary>
        private const string FallbackResourceFile = "rcUnavailable.png";

        /// <summary>Имя сборки проекта, от которого адресуются ресурсы pack URI.</summary>
        private const string AssemblyName = "categoriesBaseClasses";

        /// <summary>Кэш байтов снимков (ключ - имя файла ресурса).</summary>
        private static readonly Dictionary<string, byte[]> Cache = new Dictionary<string, byte[]>();

        /// <summary>
        /// Получает массив байтов PNG-снимка для категории.
        /// </summary>
        /// <param name="category">Код категории (А, Б, В1, В2, В3, В4, Г, Д)</param>
        /// <returns>Байты снимка; при неизвестной категории - снимок rcUnavailable</returns>
        public static byte[] GetSnapshotBytes(string category)
        {
            // An unknown or null code falls back to the unavailable image. The lookup is ordinal
            // and case-sensitive, so "в1" does not match "В1".
            string fileName = (category != null && ResourceFileByCategory.TryGetValue(category, out string mapped))
                ? mapped
                : FallbackResourceFile;

            // The cache is keyed by file name, so all unknown categories share one entry. Callers
            // get the cached array itself, not a copy.
            if (Cache.TryGetValue(fileName, out byte[] cached))
            {
                return cached;
            }

            // In a pack URI ",,," stands for the "///" of the application authority. The path
            // after "component" is relative to the named assembly's resources.
            Uri uri = new Uri("pack://application:,,,/" + AssemblyName + ";component/Images/" + fileName);
            StreamResourceInfo info = Application.GetResourceStream(uri);
            // A missing resource is never cached, so every later call for it looks it up again and
            // fails the same way.
            if (info == null)
            {
                throw new InvalidOperationException("Не найден ресурс изображения категории: Images/" + fileName);
            }

            byte[] data;
            using (Stream stream = info.Stream)
            using (MemoryStream memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                // ToArray returns exactly the bytes copied, whatever the buffer's capacity.
                data = memory.ToArray();
            }

            Cache[fileName] = data;
            return data;
        }
    }
}
