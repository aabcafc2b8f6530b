/*
 * Reads and writes named parts of a ZIP project package. Each call opens the file, works on it and
 * disposes the package on return, which saves the changes. A part is replaced by deleting and
 * recreating it; names are turned into part URIs with a leading slash, and the content type
 * follows the extension. Besides single and batch writes, the class copies parts under new names,
 * deletes parts not in a keep list and extracts parts to files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;

namespace telrara.Project
{
    /// <summary>
    /// Файл проекта - ZIP-пакет (System.IO.Packaging) с частями "/objects.xml", "/data.csv", "/manifest.txt" и ресурсами "/ключ".
    /// </summary>
    public class ProjectPackageManager
    {
        /// <summary>
        /// Adds the leading slash if missing, so "objects.xml" and "/objects.xml" name the same
        /// part.
        /// </summary>
        private static Uri partUri(string name) => PackUriHelper.CreatePartUri(new Uri(name.StartsWith("/") ? name : "/" + name, UriKind.Relative));

        /// <summary>
        /// .xml maps to text/xml, .txt and .csv to text/plain and anything else to binary; case is
        /// ignored.
        /// </summary>
        private static string contentType(string name) =>
            name.EndsWith(".xml", StringComparison.OrdinalIgnoreCase) ? "text/xml"
            : name.EndsWith(".txt", StringComparison.OrdinalIgnoreCase) || name.EndsWith(".csv", StringComparison.OrdinalIgnoreCase) ? "text/plain"
            : "application/octet-stream";

        private static void replacePart(Package package, string partName, Stream content)
        {
            Uri uri = partUri(partName);
            // A part cannot be created over an existing one, so the old one is deleted first.
            if (package.PartExists(uri)) package.DeletePart(uri);
            PackagePart part = package.CreatePart(uri, contentType(partName), CompressionOption.Normal);
            // Seekable streams are rewound so a stream the caller has just written is copied from
            // the start; a non-seekable one is copied from its current position.
            if (content.CanSeek) content.Position = 0;
            using Stream target = part.GetStream(FileMode.Create, FileAccess.Write);
            content.CopyTo(target);
        }

        /// <summary>
        /// FileMode.Create overwrites an existing file, so the package then holds only this part.
        /// </summary>
        public void saveToNewPackage(string fileName, string partName, Stream stream)
        {
            using Package package = Package.Open(fileName, FileMode.Create, FileAccess.ReadWrite);
            replacePart(package, partName, stream);
        }

        public void saveToPackageReplaceExisting(string fileName, string partName, Stream stream)
        {
            using Package package = Package.Open(fileName, FileMode.OpenOrCreate, FileAccess.ReadWrite);
            replacePart(package, partName, stream);
        }

        public void saveToPackageReplaceExisting(string fileName, string[] partNames, string[] fileNames, Action<int> progress)
        {
            using Package package = Package.Open(fileName, FileMode.OpenOrCreate, FileAccess.ReadWrite);
            // partNames[i] is filled from fileNames[i], so the two arrays must be paired by index.
            for (int i = 0; i < partNames.Length; i++)
            {
                using (FileStream file = File.OpenRead(fileNames[i])) replacePart(package, partNames[i], file);
                // Percent after each part, for example 33, 66 and 100 with three parts.
                progress?.Invoke((i + 1) * 100 / partNames.Length);
            }
        }

        public void dublicateParts(string fileName, List<KeyValuePair<string, string>> fromTo)
        {
            if (fromTo.Count == 0) return;
            using Package package = Package.Open(fileName, FileMode.OpenOrCreate, FileAccess.ReadWrite);
            // Source parts that do not exist are skipped.
            foreach (KeyValuePair<string, string> pair in fromTo.Where(p => package.PartExists(partUri(p.Key))))
            {
                // The source is buffered in memory and its stream closed before replacePart runs.
                // This matters when the target name equals the source, because the part is then
                // deleted before being rewritten.
                using var copy = new MemoryStream();
                using (Stream source = package.GetPart(partUri(pair.Key)).GetStream(FileMode.Open, FileAccess.Read)) source.CopyTo(copy);
                replacePart(package, pair.Value, copy);
            }
        }

        public void removeNonUsingParts(string fileName, IEnumerable<string> usedParts)
        {
            var used = new HashSet<Uri>(usedParts.Select(partUri));
            using Package package = Package.Open(fileName, FileMode.OpenOrCreate, FileAccess.ReadWrite);
            // The list is built before deleting so the part collection is not changed while it is
            // enumerated; names are compared as normalized URIs.
            foreach (Uri uri in package.GetParts().Select(p => p.Uri).Where(u => !used.Contains(u)).ToList())
                package.DeletePart(uri);
        }

        public void extractParts(string packageFileName, string folder, string[] partNames, string[] fileNames)
        {
            using Package package = Package.Open(packageFileName, FileMode.Open, FileAccess.Read);
            for (int i = 0; i < partNames.Length; i++)
            {
                // Absent parts are skipped, and existing target files are overwritten.
                if (!package.PartExists(partUri(partNames[i]))) continue;
                using Stream source = package.GetPart(partUri(partNames[i])).GetStream(FileMode.Open, FileAccess.Read);
                using FileStream target = File.Create(Path.Combine(folder, fileNames[i]));
                source.CopyTo(target);
            }
        }
    }
}
