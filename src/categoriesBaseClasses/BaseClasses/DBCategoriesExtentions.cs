/*
 * Extension methods that turn category, zone-class, room-feature and air-velocity enums into
 * display text, plus one that writes an object's properties into a LaTeX report as a two-column
 * table. The mappings treat unlisted values differently: some return the Unknown resource, one
 * returns an empty string, and the rest throw. A new enum member therefore has to be added to each
 * relevant switch. Several members share one short label, such as the three 2б variants, while the
 * LaTeX description methods keep a separate resource for each.
 */
using telrara.Objects;
using LaTeX;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace categories.BaseClasses
{
    public static class TBuildingCategoryExtentions
    {
        /// <summary>
        /// Any unlisted value returns the Unknown resource instead of throwing.
        /// </summary>
        public static string ToLocalizedString(this TBuildingCategory buildingCategory)
        {
            switch (buildingCategory)
            {
                case TBuildingCategory.bcA: return "А";
                case TBuildingCategory.bcB: return "Б";
                case TBuildingCategory.bcV: return "В";
                case TBuildingCategory.bcG: return "Г";
                case TBuildingCategory.bcD: return "Д";
                default: return categories.Properties.Resources.Unknown;
            }
        }
    }

    public static class ECalcZMethodExtentions
    {
        /// <summary>
        /// The labels name calculation by appendix Д or by table А.1; other values throw
        /// NotImplementedException.
        /// </summary>
        public static string ToLocalizedString(this ECalcZMethod method)
        {
            switch (method)
            {
                case ECalcZMethod.ByAppD: return "по приложению Д";
                case ECalcZMethod.ByTable: return "по таблице А.1";
                default: throw new NotImplementedException();
            }
        }
    }

    public static class TClassFZExtentions
    {
        /// <summary>
        /// czNone and its laboratory-exhaust variant share the czNone resource, and the ammonia,
        /// hydrogen and laboratory variants all print as 2б, so these cases cannot be told apart
        /// from this text. Unlisted values throw ArgumentException.
        /// </summary>
        public static string ToLocalizedString(this TClassFZ cl)
        {
            switch (cl)
            {
                case TClassFZ.czUnknown: return categories.Properties.Resources.Unknown;
                case TClassFZ.czNone: return categories.Properties.Resources.czNone;
                case TClassFZ.czNone_LaboratoryExhaust: return categories.Properties.Resources.czNone;
                case TClassFZ.czP3: return "П-III";
                case TClassFZ.czP2a: return "П-IIа";
                case TClassFZ.czP2: return "П-II";
                case TClassFZ.czP1: return "П-I";
                case TClassFZ.cz2g: return "2г";
                case TClassFZ.cz2b_Ammiak: return "2б";
                case TClassFZ.cz2b_Hydrogen: return "2б";
                case TClassFZ.cz2b_Laboratory: return "2б";
                case TClassFZ.cz22: return "22";
                case TClassFZ.cz2a: return "2а";
                case TClassFZ.cz1g: return "1г";
                case TClassFZ.cz21: return "21";
                case TClassFZ.cz1a: return "1а";
                case TClassFZ.cz20: return "20";
                case TClassFZ.cz0: return "0";
                default: throw new ArgumentException();
            }
        }

        /// <summary>
        /// Unlike ToLocalizedString, this gives each variant its own description resource, so the
        /// laboratory, ammonia and hydrogen cases stay distinct in the report. Unlisted values
        /// throw ArgumentException.
        /// </summary>
        public static string GetDescriptionInLatex(this TClassFZ classFZ)
        {
            switch (classFZ)
            {
                case TClassFZ.czUnknown: return categories.Properties.Resources.ClassFZ_Unknown;
                case TClassFZ.czNone: return categories.Properties.Resources.ClassFZ_None;
                case TClassFZ.czNone_LaboratoryExhaust: return categories.Properties.Resources.ClassFZ_None_LaboratoryExhaust;
                case TClassFZ.cz0: return categories.Properties.Resources.ClassFZ_0;
                case TClassFZ.cz1a: return categories.Properties.Resources.ClassFZ_1a;
                case TClassFZ.cz1g: return categories.Properties.Resources.ClassFZ_1g;
                case TClassFZ.cz2a: return categories.Properties.Resources.ClassFZ_2a;
                case TClassFZ.cz2b_Ammiak: return categories.Properties.Resources.ClassFZ_2b_Ammiak;
                case TClassFZ.cz2b_Hydrogen: return categories.Properties.Resources.ClassFZ_2b_Hydrogen;
                case TClassFZ.cz2b_Laboratory: return categories.Properties.Resources.ClassFZ_2b_Laboratory;
                case TClassFZ.cz2g: return categories.Properties.Resources.ClassFZ_2g;
                case TClassFZ.cz20: return categories.Properties.Resources.ClassFZ_20;
                case TClassFZ.cz21: return categories.Properties.Resources.ClassFZ_21;
                case TClassFZ.cz22: return categories.Properties.Resources.ClassFZ_22;
                case TClassFZ.czP1: return categories.Properties.Resources.ClassFZ_P1;
                case TClassFZ.czP2: return categories.Properties.Resources.ClassFZ_P2;
                case TClassFZ.czP2a: return categories.Properties.Resources.ClassFZ_P2a;
                case TClassFZ.czP3: return categories.Properties.Resources.ClassFZ_P3;
                default: throw new ArgumentException();
            }
        }
    }

    public static class TClassPUEExtentions
    {
        /// <summary>
        /// cpUnknown has no case and falls to the default, returning the Unknown resource like any
        /// unlisted value. The four В-Iб variants, including the outdoor ammonia one, share one
        /// label.
        /// </summary>
        public static string ToLocalizedString(this TClassPUE cl)
        {
            switch (cl)
            {
                case TClassPUE.cpNone: return categories.Properties.Resources.cpNone;
                case TClassPUE.cpNone_LaboratoryExhaust: return categories.Properties.Resources.cpNone;
                case TClassPUE.cpP3: return "П-III";
                case TClassPUE.cpV1g: return "В-Iг";
                case TClassPUE.cpP2a: return "П-IIа";
                case TClassPUE.cpP2: return "П-II";
                case TClassPUE.cpP1: return "П-I";
                case TClassPUE.cpV1b_Ammiak: return "В-Iб";
                case TClassPUE.cpV1b_Outdoor_Ammiak: return "В-Iб";
                case TClassPUE.cpV1b_Hydrogen: return "В-Iб";
                case TClassPUE.cpV1b_Laboratory: return "В-Iб";
                case TClassPUE.cpV2a: return "В-IIа";
                case TClassPUE.cpV1a: return "В-Iа";
                case TClassPUE.cpV2: return "В-II";
                case TClassPUE.cpV1: return "В-I";
                default: return categories.Properties.Resources.Unknown;
            }
        }

        /// <summary>
        /// Returns an empty string for unlisted values instead of throwing, unlike the FZ
        /// counterpart.
        /// </summary>
        public static string GetDescriptionInLatex(this TClassPUE classPUE)
        {
            switch (classPUE)
            {
                case TClassPUE.cpUnknown: return categories.Properties.Resources.ClassPUE_Unknown;
                case TClassPUE.cpNone: return categories.Properties.Resources.ClassPUE_None;
                case TClassPUE.cpNone_LaboratoryExhaust : return categories.Properties.Resources.ClassPUE_None_LaboratoryExhaust;
                case TClassPUE.cpV1: return categories.Properties.Resources.ClassPUE_V1;
                case TClassPUE.cpV1a: return categories.Properties.Resources.ClassPUE_V1a;
                case TClassPUE.cpV1b_Ammiak: return categories.Properties.Resources.ClassPUE_V1b_Ammiak;
                case TClassPUE.cpV1b_Outdoor_Ammiak: return categories.Properties.Resources.ClassPUE_V1b_Outdoor_Ammiak;
                case TClassPUE.cpV1b_Hydrogen: return categories.Properties.Resources.ClassPUE_V1b_Hydrogen;
                case TClassPUE.cpV1b_Laboratory: return categories.Properties.Resources.ClassPUE_V1b_Laboratory;
                case TClassPUE.cpV1g: return categories.Properties.Resources.ClassPUE_V1g;
                case TClassPUE.cpV2: return categories.Properties.Resources.ClassPUE_V2;
                case TClassPUE.cpV2a: return categories.Properties.Resources.ClassPUE_V2a;
                case TClassPUE.cpP1: return categories.Properties.Resources.ClassPUE_P1;
                case TClassPUE.cpP2: return categories.Properties.Resources.ClassPUE_P2;
                case TClassPUE.cpP2a: return categories.Properties.Resources.ClassPUE_P2a;
                case TClassPUE.cpP3: return categories.Properties.Resources.ClassPUE_P3;
                default:
                    return string.Empty;
            }
        }
    }

    public static class TOutdoorCategoryExtentions
    {
        /// <summary>
        /// Outdoor categories print as the letter followed by Н; for example, ocB gives БН.
        /// </summary>
        public static string ToLocalizedString(this TOutdoorCategory outdoorCategory)
        {
            switch (outdoorCategory)
            {
                case TOutdoorCategory.ocA: return "АН";
                case TOutdoorCategory.ocB: return "БН";
                case TOutdoorCategory.ocV: return "ВН";
                case TOutdoorCategory.ocG: return "ГН";
                case TOutdoorCategory.ocD: return "ДН";
                default: return categories.Properties.Resources.Unknown;
            }
        }
    }

    public static class IReportingObjectExtentions
    {
        /// <summary>
        /// Writes the object's visible properties into latex as a table of label and formatted
        /// value, optionally preceded by a multi-line description. props filters by property name:
        /// with ignoreprops false it is a whitelist, and with ignoreprops true it is a blacklist.
        /// When props is null, every property is kept regardless of ignoreprops.
        /// </summary>
        public static void AddPropertiesTable(this IObject reportingObject, System.Text.StringBuilder latex,
            IEnumerable<string> props = null, bool ignoreprops = false)
        {
            bool descriptionInserted = false;
            if (reportingObject.getProperty("Description") is CStringProperty descriptionProp)
            {
                // The description is moved out of the table only when it has more than one
                // non-empty line. Each line becomes a paragraph, followed by a blank one, and
                // descriptionInserted keeps it from being repeated as a row. A single-line
                // description stays in the table.
                var parts = descriptionProp.getValue().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length > 1)
                {
                    foreach (var part in parts)
                        latex.AddParagraph(part);
                    latex.AddParagraph(" ");
                    descriptionInserted = true;
                }
            }
            
            // Rows are added inside the using block, with column widths passed as 0.7 and 0.3.
            // Properties are sorted by Order before grouping, and GroupBy keeps that order inside
            // each group, so rows come category by category and in Order within each. Name is
            // always left out.
            using (var table = latex.NewTable("", 0.7, 0.3))
                foreach (var group in reportingObject.getProperties()
                    .Where(p => p.IsVisible && !p.Name.Equals("Name"))
                    .OrderBy(p => p.Order)
                    .GroupBy(p => p.Category)
                    .OrderBy(g => g.Key))
                    foreach (var prop in group)
                    {
                        // Description is matched by name because it can appear either as
                        // paragraphs above the table or as a row in it.
                        if (prop.Name == "Description")
                        {
                            if (descriptionInserted)
                                continue;
                            else
                            {
                                // A Description row is also dropped when its value is blank or is
                                // not a string.
                                if (string.IsNullOrWhiteSpace(prop.getValueAsObject() as string))
                                    continue;
                            }
                        }
                        
                        if (props != null)
                            if (!(ignoreprops || props.Contains(prop.Name)) || ignoreprops && props.Contains(prop.Name))
                                continue;

                        // Double properties whose value is NaN are left out of the table.
                        if (prop is CDoubleProperty dprop && double.IsNaN(dprop.getValue()))
                            continue;

                        // A non-blank tooltip is used as the row label instead of the display
                        // name. Both the label and the value pass through ToLatexValidString
                        // before insertion.
                        table.AddRow((string.IsNullOrWhiteSpace(prop.ToolTip) ? prop.DisplayName : prop.ToolTip).ToLatexValidString(),
                                     prop.ToFormattedString().ToLatexValidString()
                    );
                    }
        }
    }

    public static class TRoomCategoryExtentions
    {
        /// <summary>
        /// rcUnknown and rcUnavailable map to resource text; any other unlisted value throws
        /// NotImplementedException.
        /// </summary>
        public static string ToLocalizedString(this TRoomCategory roomCategory)
        {
            switch (roomCategory)
            {
                case TRoomCategory.rcA: return "А";
                case TRoomCategory.rcB: return "Б";
                case TRoomCategory.rcV1: return "В1";
                case TRoomCategory.rcV2: return "В2";
                case TRoomCategory.rcV3: return "В3";
                case TRoomCategory.rcV4: return "В4";
                case TRoomCategory.rcG: return "Г";
                case TRoomCategory.rcD: return "Д";
                case TRoomCategory.rcUnknown: return categories.Properties.Resources.Unknown;
                case TRoomCategory.rcUnavailable: return categories.Properties.Resources.CategoryUnavailable;
                default: throw new NotImplementedException();
            }
        }
    }

    public static class RoomFeatureExtentions
    {
        /// <summary>
        /// None maps to the shared NoValue resource from telrara, and the other features have fixed
        /// Russian labels. Unlisted values throw.
        /// </summary>
        public static string ToLocalizedString(this RoomFeature roomFeature)
        {
            switch (roomFeature)
            {
                case RoomFeature.None:
                    return telrara.Properties.Resources.NoValue;
                case RoomFeature.Ventilation:
                    return "Венткамера (вытяжная система)";
                case RoomFeature.CarService:
                    return "Обслуживание автомобилей";
                case RoomFeature.CarParking:
                    return "Стоянка автомобилей";
                case RoomFeature.SupplyVentilation:
                    return "Венткамера (приточная система)";
                default: throw new NotImplementedException();
            }
        }

        /// <summary>
        /// None yields an empty string. Each other feature yields its label followed by the
        /// normative clause to apply when assigning the room category.
        /// </summary>
        public static string GetToolTip(this RoomFeature roomFeature)
        {
            switch (roomFeature)
            {
                case RoomFeature.None:
                    return string.Empty;
                case RoomFeature.Ventilation:
                    return "Венткамера (вытяжная система): категорию помещения для вентиляционного оборудования вытяжных систем общеобменной вентиляции и местных отсосов принять по п. 6.6 СП 7.13130.2013";
                case RoomFeature.CarService:
                    return "Обслуживание автомобилей: категорию помещения принять с учётом п.п. 6.11, 6.12 СП 364.131150.2018";
                case RoomFeature.CarParking:
                    return "Стоянка автомобилей: категорию помещения принять с учётом п. 7.19 СП 551.1311500.2026";
                case RoomFeature.SupplyVentilation:
                    return "Венткамера (приточная система): категорию помещения для вентиляционного оборудования приточных систем вентиляции принять по п. 6.7 СП 7.13130.2013";
                default: throw new NotImplementedException();
            }
        }

        /// <summary>
        /// True for both exhaust and supply ventilation rooms and false for every other feature.
        /// </summary>
        public static bool IsVentilationRoom(this RoomFeature roomFeature)
        {
            return roomFeature == RoomFeature.Ventilation || roomFeature == RoomFeature.SupplyVentilation;
        }
    }

    public static class AirVelocityOptionExtentions
    {
        /// <summary>
        /// Labels for entering the air velocity by hand or calculating it; unlisted values throw
        /// NotImplementedException.
        /// </summary>
        public static string ToLocalizedString(this AirVelocityOption airVelocityOption)
        {
            switch (airVelocityOption)
            {
                case AirVelocityOption.ByUser:
                    return "ввести значение";
                case AirVelocityOption.Calculated:
                    return "рассчитать";
                default: throw new NotImplementedException();
            }
        }
    }

}
