/*
 * Declares the IFC identification data a model object carries (GUID, long name, area, height,
 * bounding-box text) and the regional IDS export formats.
 */
using telrara.Objects;

namespace categories.BIM {

    public interface IIfcIdentification: IObject {
        string Guid { get; set; }
        string LongName { get; set; }
        double Area { get; set; }
        double Height { get; set; }
        string BBoxData { get; set; }
    }

    public enum IdsExportFormat {
        Moscow,
        Spb,
        Sverdlovsk
    }
}
