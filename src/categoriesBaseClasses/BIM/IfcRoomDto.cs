/*
 * Carries one IfcSpace between import, matching and IDS export. Area and Height stay NaN when the
 * import finds no matching quantity.
 */
using categories.BaseClasses;

namespace categories.BIM
{
    public class IfcRoomDto
    {
        public string GlobalId { get; set; }
        public string Name { get; set; }
        public string LongName { get; set; }
        public double Area { get; set; }
        public double Height { get; set; }
        public string SpaceUseCode { get; set; }
        public string Category { get; set; }
        public IRoom SourceRoom { get; set; }
    }
}
