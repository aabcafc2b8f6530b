/*
 * Packages fire-hazard category results for rooms into a BCF file that other BIM tools can open as
 * issues. Export makes one topic per room, with a title, a text description and a snapshot picked
 * by category. Each topic points its single viewpoint at the room through its GlobalId.
 * GetDescription writes the description and, depending on the export format, names the property
 * and property set the room should carry. After all topics are built, the whole package is
 * serialized and written to disk in one step.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using telrara.Buses;

namespace categories.BIM
{
    public class BcfExport
    {
        /// <summary>
        /// An empty room list still writes a valid package with zero topics, named after the output
        /// file without its extension.
        /// </summary>
        public static void Export(string bcfFilename, List<IfcRoomDto> calculatedRooms, IdsExportFormat format)
        {
            var bcf = new BCF
            {
                Version = "2.1",
                ProjectId = BcfGuid.NewGuid(),
                ProjectName = Path.GetFileNameWithoutExtension(bcfFilename),
                Topics = new List<Topic>()
            };
            foreach (var room in calculatedRooms)
            {
                var description = GetDescription(room, format);
                // One id is generated per room and used in two places, the markup viewpoint and
                // the visualization info, which is what ties the two together inside the package.
                var viewpointId = BcfGuid.NewGuid();

                var topic = new Topic
                {
                    Markup = new BCFMarkup
                    {
                        Topic = new BCFTopic(BcfGuid.NewGuid(), "Request", "Open")
                        {
                            Title = "Помещение " + room.Name + " (" + room.LongName + ") — Категория " + room.Category,
                            Description = description,
                            CreationDate = System.DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss"),
                            CreationAuthor = "FireCategories"
                        }, Viewpoints = new List<BCFViewpoint>()
                        {
                            new BCFViewpoint(viewpointId)
                            {
                                // The viewpoint and snapshot entry names are the same for every
                                // topic; the topic's own id keeps them apart.
                                Viewpoint = "viewpoint.bcfv", Snapshot = "snapshot.png"
                            }
                        }
                    },
                    Visualization = new BCFVisualizationInfo(viewpointId)
                    {
                        SpacesVisible = "true", SelectionComponent = room.GlobalId
                    },
                    SnapshotImage = BcfCategorySnapshots.GetSnapshotBytes(room.Category)
                };

                // Topics keep the order of calculatedRooms.
                bcf.Topics.Add(topic);
            }

            // Serialize returns the whole package as a stream. It is disposed only after its
            // contents are copied.
            using (var packageStream = bcf.Serialize())
            {
                // File.Create replaces an existing file at this path rather than adding to it.
                using (var fileStream = File.Create(bcfFilename))
                {
                    packageStream.CopyTo(fileStream);
                }
            }
        }

        /// <summary>
        /// Builds a two-line text. The first line is a fixed heading; the second names the room's
        /// GlobalId, the property and set the chosen format expects, and the category value. For
        /// example, format Spb with category "В1" gives the Spb property and set text ending in "—
        /// В1.".
        /// </summary>
        private static string GetDescription(IfcRoomDto room, IdsExportFormat format)
        {
            var sb = new StringBuilder();
            sb.AppendLine("Результаты расчета в FireCategories. ");
            sb.Append("У помещения с GlobalId = '" + room.GlobalId + "' необходимо указать свойство ");
            switch (format)
            {
                case IdsExportFormat.Moscow:
                    sb.AppendLine("'FireRiskFactor' {IFCLABEL} в наборе свойств 'Pset_SpaceFireSafetyRequirements' — " + room.Category +
                                  ".");
                    break;
                case IdsExportFormat.Spb:
                    sb.AppendLine("'Категория пожарной и взрывопожарной опасности' {IFCTEXT} в наборе свойств 'Пожарные параметры' — " + room.Category + ".");
                    break;
                case IdsExportFormat.Sverdlovsk:
                    sb.AppendLine("'Категория взрывопожарной опасности' {IFCTEXT} в наборе свойств 'Пожарные параметры' — " + room.Category + ".");
                    break;
                // An unrecognised format is logged, not thrown, so the export still finishes. That
                // room's description then carries a generic property name and no category value.
                default:
                    LogBus.Logger.Error($"{nameof(GetDescription)}({format}): Unknown Argument Exception.");
                    sb.AppendLine("'Категория взрывопожарной опасности'.");
                    break;
            }

            return sb.ToString();
        }
    }
}
