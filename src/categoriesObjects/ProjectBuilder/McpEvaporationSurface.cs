/*
 * Describes an open liquid surface that evaporates, such as a bath or open tank.
 * GetCategoriesObject checks that area and mass are present, throwing ProjectBuildException that
 * names the owning loading, and then builds and initialises a CEvaporationSurface.
 */
using categories.Objects;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace categories.ProjectBuilder
{
    [Description("Поверхность испарения жидкости (открытая емкость, ванна и т.п.)")]
    public class McpEvaporationSurface
    {
        [Description("Наименование (необязательно)")]
        public string Name { get; set; }

        [Description("Площадь испарения, м²")]
        [Required]
        public double? Square { get; set; }

        [Description("Масса жидкости, кг")]
        [Required]
        public double? Mass { get; set; }

        /// <summary>
        /// loadingName is used only in the error messages. The [Required] attributes are not
        /// evaluated here; these explicit checks are what stop a build with missing data.
        /// </summary>
        internal CEvaporationSurface GetCategoriesObject(string loadingName)
        {
            if (!Square.HasValue)
                throw new ProjectBuildException($"Недостаточно данных. Укажите площадь испарения (Square) у поверхности испарения нагрузки «{loadingName}»");
            if (!Mass.HasValue)
                throw new ProjectBuildException($"Недостаточно данных. Укажите массу жидкости (Mass) у поверхности испарения нагрузки «{loadingName}»");
            // Name may be null, since it is optional in the input.
            var surface = new CEvaporationSurface(Name, Square.Value, Mass.Value);
            surface.initialize();
            return surface;
        }
    }
}
