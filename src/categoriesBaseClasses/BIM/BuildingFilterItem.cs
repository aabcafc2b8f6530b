/*
 * Holds a display label together with the building it refers to.
 */
namespace categories.BIM
{
    class BuildingFilterItem
    {
        public string DisplayName { get; set; }
        public categories.BaseClasses.IBuilding Building { get; set; }
    }
}
