/*
 * One room-combo entry, where a null Room means "create new".
 */
namespace categories.BIM
{
    public class RoomOption
    {
        public string DisplayName { get; set; }
        public categories.BaseClasses.IRoom Room { get; set; }
        public bool IsCreateNew => Room == null;
    }
}
