/*
 * Models a loading with no combustible material at all. It creates and initialises a
 * CNonburnableLoading, names it, and sets the hot-materials flag only when the input gives one.
 */
using categories.Objects;
using categories.Properties;
using System.ComponentModel;

namespace categories.ProjectBuilder
{
    [Description("Негорючие материалы. Используется, только если в помещении нет горючих материалов вовсе - например, насосная станция перекачки воды или склад негорючих материалов в негорючей упаковке")]
    public class McpNonburnableLoading : McpLoading
    {
        [Description("Материалы находятся в горячем, раскаленном или расплавленном состоянии (или сопровождаются выделением лучистого тепла, искр, пламени)")]
        public bool? IsHot { get; set; }

        internal override string Name => Resources.NonburnableLoading;

        /// <summary>
        /// No substance check is made; this loading kind carries no substance.
        /// </summary>
        internal override CLoading GetCategoriesObject()
        {
            // The parameterless constructor is used, so the name is set after initialize.
            var loading = new CNonburnableLoading();
            loading.initialize();
            loading.setName(Name);
            // When IsHot is omitted, CNonburnableLoading keeps its own default value.
            if (IsHot.HasValue)
                loading.setPropertyValue("IsHot", IsHot.Value);
            return loading;
        }
    }
}
