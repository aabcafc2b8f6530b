using System;
using System.IO;
using System.Linq;
using Xbim.Ifc;
using Xbim.Ifc4.Interfaces;
using Xunit;

namespace Categories.Tests
{
    public class IfcReadTests
    {
        // имя в форме \X2\...\X0\, как его пишут Revit, Renga и ArchiCAD
        static string X2(string s) => "\\X2\\" + string.Concat(s.Select(c => ((int)c).ToString("X4"))) + "\\X0\\";

        // два помещения с русскими именами в форме \X2\, площади и высота в мм (IFC4: без единицы площади; IFC2X3: мм²)
        internal static string WriteIfc(string schema = "IFC4", string areaUnit = "")
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ifc");
            File.WriteAllText(path, $@"ISO-10303-21;
HEADER;
FILE_DESCRIPTION(('ViewDefinition [CoordinationView]'),'2;1');
FILE_NAME('дом;1.ifc','2024-01-01T00:00:00',(''),(''),'','','');
FILE_SCHEMA(('{schema}'));
ENDSEC;
DATA;
/* единицы: мм */
#1=IFCPROJECT('0YvctVUKr0kugbFTf53O9L',$,'Проект',$,$,$,$,(#9),#2);
#2=IFCUNITASSIGNMENT((#3,#4{areaUnit}));
#3=IFCSIUNIT(*,.LENGTHUNIT.,.MILLI.,.METRE.);
#4=IFCSIUNIT(*,.PLANEANGLEUNIT.,$,.RADIAN.);
#5=IFCSIUNIT(*,.AREAUNIT.,.MILLI.,.SQUARE_METRE.);
#10=IFCSPACE('2hQBAVPOr5VxhS3Jl0O47h',$,'101',$,$,$,$,'{X2("Склад")} ''А'' \X\B0',.ELEMENT.,.INTERNAL.,$);
#11=IFCSPACE('3hQBAVPOr5VxhS3Jl0O47h',$,'{X2("Венткамера")}',$,$,$,$,$,.ELEMENT.,.INTERNAL.,$);
#20=IFCQUANTITYAREA('NetFloorArea',$,$,20000000.,$);
#21=IFCQUANTITYLENGTH('Height',$,$,3000.,$);
#22=IFCQUANTITYAREA('GrossFloorArea',$,$,1.2E7,$);
#23=IFCELEMENTQUANTITY('1',$,'BaseQuantities',$,$,(#20,#21));
#24=IFCELEMENTQUANTITY('2',$,'BaseQuantities',$,$,(#22));
#25=IFCRELDEFINESBYPROPERTIES('3',$,$,$,(#10),#23);
#26=IFCRELDEFINESBYPROPERTIES('4',$,$,$,
  (#11),#24);
#30=IFCPROPERTYSINGLEVALUE('RUS_SpaceUseCode',$,IFCLABEL('{X2("ПЗ")} 31 06 23'),$);
#31=IFCPROPERTYSET('5',$,'Pset_RUS',$,(#30));
#32=IFCRELDEFINESBYPROPERTIES('6',$,$,$,(#10),#31);
#33=IFCPROPERTYSINGLEVALUE('RUS_SpaceUseCode',$,IFCLABEL('{X2("ПЗ")} 06'),$);
#34=IFCPROPERTYSET('7',$,'Pset_RUS',$,(#33));
#35=IFCSPACETYPE('8',$,'Тип',$,$,(#34),$,$,$,.SPACE.);
#36=IFCRELDEFINESBYTYPE('9',$,$,$,(#11),#35);
ENDSEC;
END-ISO-10303-21;
");
            return path;
        }

        // Путь IfcImport.ReadSpacesFromIfc: помещения, их количества (через IfcElementQuantity), единицы проекта, свойство RUS_SpaceUseCode
        // из собственного набора свойств или из набора объекта типа.
        [Theory]
        [InlineData("IFC4", "")]
        [InlineData("IFC2X3", ",#5")]
        public void SpacesWithQuantitiesUnitsAndPropertiesAreRead(string schema, string areaUnit)
        {
            string path = WriteIfc(schema, areaUnit);
            int percent = -1;
            using (var model = IfcStore.Open(path, null, null, (p, state) => percent = p, Xbim.IO.XbimDBAccess.Read, -1))
            {
                var units = model.Instances.OfType<IIfcProject>().Single().UnitsInContext.Units.OfType<IIfcSIUnit>().ToList();
                Assert.Equal(IfcSIPrefix.MILLI, units.Single(u => u.UnitType == IfcUnitEnum.LENGTHUNIT).Prefix);
                Assert.Null(units.Single(u => u.UnitType == IfcUnitEnum.PLANEANGLEUNIT).Prefix);
                Assert.Equal(areaUnit != "", units.Any(u => u.UnitType == IfcUnitEnum.AREAUNIT));

                var spaces = model.Instances.OfType<IIfcSpace>().ToList();
                Assert.Equal(2, spaces.Count);
                Assert.Equal("2hQBAVPOr5VxhS3Jl0O47h", spaces[0].GlobalId);
                Assert.Equal("Склад 'А' °", (string)spaces[0].LongName.Value);
                Assert.Equal("Венткамера", (string)(spaces[1].LongName ?? spaces[1].Name).Value);

                var quantities = spaces[0].IsDefinedBy.Select(r => r.RelatingPropertyDefinition).OfType<IIfcElementQuantity>().SelectMany(q => q.Quantities).ToList();
                Assert.Equal(20000000.0, quantities.OfType<IIfcQuantityArea>().Single().AreaValue);
                Assert.Equal("Height", quantities.OfType<IIfcQuantityLength>().Single().Name.ToString());
                Assert.Equal(3000.0, quantities.OfType<IIfcQuantityLength>().Single().LengthValue);
                Assert.Equal(1.2E7, spaces[1].IsDefinedBy.Select(r => r.RelatingPropertyDefinition).OfType<IIfcElementQuantity>()
                    .SelectMany(q => q.Quantities).OfType<IIfcQuantityArea>().Single().AreaValue);

                string UseCode(IIfcSpace s) => s.IsDefinedBy.Select(r => r.RelatingPropertyDefinition).OfType<IIfcPropertySet>()
                    .Concat(s.IsTypedBy.SelectMany(r => r.RelatingType.HasPropertySets).OfType<IIfcPropertySet>())
                    .SelectMany(ps => ps.HasProperties).OfType<IIfcPropertySingleValue>()
                    .Single(p => p.Name.ToString() == "RUS_SpaceUseCode").NominalValue?.Value?.ToString();
                Assert.Equal("ПЗ 31 06 23", UseCode(spaces[0]));
                Assert.Equal("ПЗ 06", UseCode(spaces[1]));
            }
            Assert.Equal(100, percent);
            File.Delete(path);
        }
    }
}
