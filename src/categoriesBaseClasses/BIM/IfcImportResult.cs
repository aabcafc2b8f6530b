/*
 * Holds the choices for an IFC import: whether to make a new building or use a source building id,
 * how room names are composed, and per-room mappings to target rooms and user-chosen categories.
 */
using categories.BaseClasses;

namespace categories.BIM
{
    public class IfcImportResult
    {
        public bool CreateNewBuilding { get; set; }
        public string SourceBuildingId { get; set; }
        public string RoomNamePattern { get; set; } = "NameLongName";
        public string RoomNameSeparator { get; set; } = ". ";
        public System.Collections.Generic.List<IfcRoomMapping> Mappings { get; set; }
    }

    public class IfcRoomMapping
    {
        public IfcRoomDto Source { get; set; }
        public IRoom TargetRoom { get; set; }
        public TRoomCategory CategoryByUser { get; set; }
    }
}
