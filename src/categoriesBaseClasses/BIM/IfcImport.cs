using System;
using System.Collections.Generic;
using System.Linq;
using telrara.Common;
using Xbim.Common;
using Xbim.Ifc;
using Xbim.Ifc4.Interfaces;
using Xbim.Ifc4.ProductExtension;

namespace categories.BIM
{
    public class IfcImport
    {
        // The import consists of exactly two stages: loading the IFC model and parsing the rooms.
        public const int ProgressStageCount = 2;
        public const string ReadStageCaption = "Чтение файла IFC";
        public const string ParseStageCaption = "Разбор помещений";

        /// <summary>
        /// Runs once before the class is first used, so every IfcStore.Open here uses the memory
        /// model provider.
        /// </summary>
        static IfcImport()
        {
            Xbim.Ifc.MemoryModelProviderExtensions.UseMemoryModelProvider(Xbim.Ifc.IfcStore.ModelProviderFactory);
        }

        // read-only extraction of spaces for display/analysis
        public static List<IfcRoomDto> ReadSpacesFromIfc(string ifcFilePath, IOperationProgress progress = null)
        {
            var result = new List<IfcRoomDto>();
            // Progress goes through the cancel wrapper. The read stage reports percent on a 0..100
            // scale.
            var cancel = new CancelRememberingProgress(progress);
            var readStage = new StageProgress(cancel, ReadStageCaption, 100);

            using (var model = IfcStore.Open(ifcFilePath, null, null,
                       (percent, state) => readStage.Report(percent),
                       Xbim.IO.XbimDBAccess.Read, -1))
            {
                // A cancel during reading takes effect only once Open has returned.
                cancel.ThrowIfCanceled();
                readStage.Finish();

                // area/height are converted into the model units. Area stays squared (m² relative to the
                // model unit – covers m² and mm² both) and height stays linear (m relative to the model unit).
                var project = model.Instances.OfType<IIfcProject>().FirstOrDefault();
                // A missing project or unit assignment gives factors of 1.
                var (linearFactor, areaFactor) = GetUnitFactors(project?.UnitsInContext);

                var ifcSpaces = model.Instances.OfType<IIfcSpace>().ToList();
                // One step per space. A file with no spaces gives a stage with a count of 0.
                var parseStage = new StageProgress(progress, ParseStageCaption, ifcSpaces.Count);
                foreach (var space in ifcSpaces)
                {
                    parseStage.Advance();

                    // NaN marks "not found", so a real zero stays distinguishable.
                    double area = double.NaN;
                    double grossArea = double.NaN;
                    double height = double.NaN;

                    // Only IfcElementQuantity sets attached directly through IsDefinedBy are read.
                    // Quantities from the type are not.
                    var quantities = space.IsDefinedBy
                        .Select(r => r.RelatingPropertyDefinition).OfType<IIfcElementQuantity>()
                        .SelectMany(eq => eq.Quantities);

                    foreach (var quantity in quantities)
                    {
                        if (quantity is IIfcQuantityArea qa)
                        {
                            // площадь помещения: NetFloorArea, иначе GrossFloorArea (площади стен и потолка - не площадь помещения)
                            string name = qa.Name.ToString();
                            // Names are compared ignoring case, and if a name repeats, the last
                            // value wins. The area falls back to GrossFloorArea, and stays NaN if
                            // neither is present.
                            if (name.Equals("NetFloorArea", StringComparison.InvariantCultureIgnoreCase))
                                area = (double)qa.AreaValue * areaFactor;
                            else if (name.Equals("GrossFloorArea", StringComparison.InvariantCultureIgnoreCase))
                                grossArea = (double)qa.AreaValue * areaFactor;
                        }
                        else if (quantity is IIfcQuantityLength ql)
                        {
                            string name = ql.Name.ToString();
                            if (name.Equals("Height", StringComparison.InvariantCultureIgnoreCase))
                                height = (double)ql.LengthValue * linearFactor;
                        }
                    }

                    // LongName falls back to Name, so both fields can hold the same text.
                    var longName = space.LongName ?? space.Name;
                    result.Add(new IfcRoomDto
                    {
                        GlobalId = space.GlobalId,
                        Name = space.Name.HasValue ? (string)space.Name.Value : null,
                        LongName = longName.HasValue ? (string)longName.Value : null,
                        Area = double.IsNaN(area) ? grossArea : area,
                        Height = height,
                        SpaceUseCode = FindPropertyValue(space, "RUS_SpaceUseCode")
                    });
                }
                parseStage.Finish();
            }
            
            return result;
        }

        // finds a property by name in any of the property sets attached to the IfcSpace itself
        // (its own IfcPropertySet or those inherited via IfcRelDefinesByType), regardless of which
        // named property set it belongs to – unlike the quantity extraction, which is restricted
        // to IfcElementQuantity objects.
        private static string FindPropertyValue(IIfcSpace space, string propertyName)
        {
            // Own property sets come before type property sets, and the first single-value match
            // wins. The result is null if there is no match or no nominal value.
            var ownPropertySets = space.IsDefinedBy
                .Select(r => r.RelatingPropertyDefinition).OfType<IIfcPropertySet>();
            var typePropertySets = space.IsTypedBy
                .Where(r => r.RelatingType != null)
                .SelectMany(r => r.RelatingType.HasPropertySets).OfType<IIfcPropertySet>();

            var prop = ownPropertySets.Concat(typePropertySets)
                .SelectMany(ps => ps.HasProperties)
                .OfType<IIfcPropertySingleValue>()
                .FirstOrDefault(p => propertyName.Equals(p.Name.ToString(), StringComparison.InvariantCultureIgnoreCase));

            return prop?.NominalValue?.Value?.ToString();
        }

        // factors that convert model-unit values into project units. linearFactor applies to length-type
        // quantities (Height), areaFactor – to area-type ones. For mm (factor 0.001) linear = 0.001,
        // area = 1E-06; for m both factors are 1. If the model declares no SI area unit, the area
        // scale falls back to linearFactor².
        private static (double linearFactor, double areaFactor) GetUnitFactors(IIfcUnitAssignment unitsInContext)
        {
            double linear = 1.0;
            double area = 1.0;
            bool areaFromUnitContext = false;

            // No unit assignment means both factors are 1.
            if (unitsInContext == null) return (1.0, 1.0);

            foreach (var unit in unitsInContext.Units)
            {
                // Only SI length and area units are read, and the unit name itself is ignored. A
                // prefix not listed below, or no prefix, gives 1. If there are several length
                // units, the last one wins.
                if (!(unit is IIfcSIUnit si)) continue;
                if (si.UnitType != IfcUnitEnum.LENGTHUNIT && si.UnitType != IfcUnitEnum.AREAUNIT) continue;

                double factor = 1.0;
                if (si.Prefix.HasValue)
                {
                    switch (si.Prefix.Value)
                    {
                        case IfcSIPrefix.MILLI: factor = 0.001; break;
                        case IfcSIPrefix.CENTI: factor = 0.01; break;
                        case IfcSIPrefix.DECI: factor = 0.1; break;
                        case IfcSIPrefix.HECTO: factor = 100; break;
                        case IfcSIPrefix.KILO: factor = 1000; break;
                        case IfcSIPrefix.DECA: factor = 10; break;
                    }
                }

                if (si.UnitType == IfcUnitEnum.LENGTHUNIT) linear = factor;
                else if (si.UnitType == IfcUnitEnum.AREAUNIT) { area = factor * factor; areaFromUnitContext = true; }
            }

            // no area unit declared in the model – derive it from the length scale (m² / mm²)
            if (!areaFromUnitContext) area = linear * linear;

            return (linear, area);
        }
    }
}
