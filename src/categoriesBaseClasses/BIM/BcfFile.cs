using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Xml.Serialization;

namespace categories.BIM
{
    /// <summary>
    /// Упаковка BCF 2.1: архив формата ZIP, содержащий файлы конфигурации и по одной
    /// папке GUID на каждую тему (topic) с файлами markup.bcf, viewpoint.bcfv и snapshot.png.
    /// </summary>
    public class BCF
    {
        /// <summary>Версия формата BCF из файла bcf.version (по умолчанию 2.1).</summary>
        public string Version { get; set; }

        /// <summary>Идентификатор проекта (project.bcfp); при сохранении без него генерируется новый GUID.</summary>
        public string ProjectId { get; set; }

        /// <summary>Название проекта BCF (необязательно).</summary>
        public string ProjectName { get; set; }

        /// <summary>Темы (замечания) BCF-файла.</summary>
        public List<Topic> Topics { get; set; }

        /// <summary>
        /// Пространство имен без префиксов: файлы BCF должны использовать xmlns по умолчанию
        /// (xmlns="..."), поэтому каждый сериализатор создается с этим пространством.
        /// </summary>
        private static readonly XmlSerializerNamespaces EmptyNs = CreateEmptyNs();

        /// <summary>
        /// Mapping the empty prefix to the empty namespace stops XmlSerializer from adding its
        /// default xmlns:xsi and xmlns:xsd declarations.
        /// </summary>
        private static XmlSerializerNamespaces CreateEmptyNs()
        {
            var ns = new XmlSerializerNamespaces();
            ns.Add(string.Empty, string.Empty);
            return ns;
        }

        /// <summary>
        /// Сериализует BCF-файл в поток в памяти.
        /// </summary>
        /// <returns>Поток с BCF-файлом; позиция потока установлена в начало.</returns>
        public Stream Serialize()
        {
            var stream = new MemoryStream();
            // leaveOpen is true so the MemoryStream survives the archive's disposal. Disposing the
            // archive is what writes the central directory, so the stream is complete only after
            // this block.
            using (var archive = new ZipArchive(stream, ZipArchiveMode.Create, true))
            {
                ZipArchiveEntry bcfVersionEntry = archive.CreateEntry("bcf.version");
                // StreamWriter's default encoding is UTF-8 without a byte-order mark, which
                // matches the utf-8 declaration the serializer writes.
                using (StreamWriter writer = new StreamWriter(bcfVersionEntry.Open()))
                {
                    var serializer = new XmlSerializer(typeof(BCFVersion));
                    var bcfVersion = new BCFVersion { VersionId = Version ?? "2.1" };
                    serializer.Serialize(writer, bcfVersion, EmptyNs);
                }

                ZipArchiveEntry extensionsEntry = archive.CreateEntry("extensions.xml");
                using (StreamWriter writer = new StreamWriter(extensionsEntry.Open()))
                {
                    writer.Write("<?xml version=\"1.0\" encoding=\"UTF-8\"?><Extensions/>");
                }

                ZipArchiveEntry projectEntry = archive.CreateEntry("project.bcfp");
                using (StreamWriter writer = new StreamWriter(projectEntry.Open()))
                {
                    var serializer = new XmlSerializer(typeof(BCFProjectExtension));
                    // A missing ProjectId is replaced on every call and not stored back, so two
                    // Serialize calls give two different project ids.
                    var bcfProject = new BCFProjectExtension
                    {
                        Project = new BCFProject { ProjectId = ProjectId ?? BcfGuid.NewGuid(), Name = ProjectName },
                        ExtensionSchema = string.Empty
                    };
                    serializer.Serialize(writer, bcfProject, EmptyNs);
                }

                if (Topics != null)
                {
                    foreach (var topic in Topics)
                    {
                        var markup = topic.Markup;
                        // A topic without markup or without a Topic element is skipped entirely
                        // and gets no folder.
                        if (markup?.Topic == null) continue;

                        // The topic Guid is the folder name, so markup.bcf, viewpoint.bcfv and
                        // snapshot.png of one topic share this prefix.
                        string guid = markup.Topic.Guid;
                        string folder = guid + "/";
                        // An explicit entry ending in "/" records the folder itself in the
                        // archive.
                        archive.CreateEntry(folder);

                        ZipArchiveEntry markupEntry = archive.CreateEntry(folder + "markup.bcf");
                        using (StreamWriter writer = new StreamWriter(markupEntry.Open()))
                        {
                            var serializer = new XmlSerializer(typeof(BCFMarkup));
                            serializer.Serialize(writer, markup, EmptyNs);
                        }

                        // The viewpoint and the snapshot are only written together. A topic
                        // without Visualization gets markup.bcf alone, even when SnapshotImage is
                        // set.
                        if (topic.Visualization != null)
                        {
                            // This runs before serialization, so whatever it prepares on the
                            // object is part of the written viewpoint.
                            topic.Visualization.BuildComponents();

                            ZipArchiveEntry viewpointEntry = archive.CreateEntry(folder + "viewpoint.bcfv");
                            using (StreamWriter writer = new StreamWriter(viewpointEntry.Open()))
                            {
                                var serializer = new XmlSerializer(typeof(BCFVisualizationInfo));
                                serializer.Serialize(writer, topic.Visualization, EmptyNs);
                            }

                            // Without an image the generic unavailable snapshot is used. This can
                            // throw InvalidOperationException if that resource is missing.
                            byte[] snapshotBytes = topic.SnapshotImage
                                ?? BcfCategorySnapshots.GetSnapshotBytes(null);
                            ZipArchiveEntry snapshotEntry = archive.CreateEntry(folder + "snapshot.png");
                            using (Stream entryStream = snapshotEntry.Open())
                            {
                                entryStream.Write(snapshotBytes, 0, snapshotBytes.Length);
                            }
                        }
                    }
                }
            }

            // Reset only after the archive is disposed. The caller owns the returned stream and
            // must dispose it.
            stream.Position = 0;
            return stream;
        }
    }

    /// <summary>
    /// Тема BCF-файла: разметка, точка обзора и снимок экрана.
    /// </summary>
    public class Topic
    {
        /// <summary>Разметка темы (markup.bcf).</summary>
        public BCFMarkup Markup { get; set; }

        /// <summary>Точка обзора темы (viewpoint.bcfv).</summary>
        public BCFVisualizationInfo Visualization { get; set; }

        /// <summary>Снимок экрана в формате PNG (snapshot.png).</summary>
        public byte[] SnapshotImage { get; set; }
    }
}
