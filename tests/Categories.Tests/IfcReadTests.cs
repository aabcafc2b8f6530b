/*
 * Writes a small IFC text file to the temp folder, reads it back with IfcImport.ReadSpacesFromIfc
 * and checks the two spaces returned. The checks cover names decoded from \X2\ hex runs,
 * quantities converted from millimetres to metres, and the space use code taken either from the
 * space's own property set or from its type. The theory runs once per schema, one run without and
 * one with an explicit area unit. The Progress recorder turns each stage into a "caption:total"
 * entry, so the stage sequence compares as plain strings.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using categories.BIM;
using telrara.Common;
using Xunit;

namespace Categories.Tests
{
    public class IfcReadTests
    {
        // имя в форме \X2\...\X0\, как его пишут Revit, Renga и ArchiCAD
        static string X2(string s) => "\\X2\\" + string.Concat(s.Select(c => ((int)c).ToString("X4"))) + "\\X0\\";

        // два помещения с русскими именами в форме \X2\, площади и высота в мм
        internal static string WriteIfc(string schema = "IFC4", string areaUnit = "")
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ifc");
            // The areaUnit text is spliced into the unit list. With an empty string only length
            // and angle units are assigned, so area has to follow from the millimetre length unit.
            // With ",#5" the square-millimetre entity, which is always written, is also
            // referenced.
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
#23=IFCELEMENTQUANTITY('1',$,'Qto_SpaceBaseQuantities',$,$,(#20,#21,#27,#28));
#24=IFCELEMENTQUANTITY('2',$,'BaseQuantities',$,$,(#22));
#25=IFCRELDEFINESBYPROPERTIES('3',$,$,$,(#10),#23);
#26=IFCRELDEFINESBYPROPERTIES('4',$,$,$,
  (#11),#24);
/* у первого помещения ещё площадь стен и площадь брутто после нетто: площадь помещения — нетто пола */
#27=IFCQUANTITYAREA('NetWallArea',$,$,8.8E7,$);
#28=IFCQUANTITYAREA('GrossFloorArea',$,$,2.2E7,$);
#30=IFCPROPERTYSINGLEVALUE('RUS_SpaceUseCode',$,IFCLABEL('{X2("ПЗ")} 06'),$);
#31=IFCPROPERTYSET('5',$,'Pset_RUS',$,(#30));
#32=IFCRELDEFINESBYPROPERTIES('6',$,$,$,(#10),#31);
#33=IFCPROPERTYSINGLEVALUE('RUS_SpaceUseCode',$,IFCLABEL('{X2("ПЗ")} 31 06 23'),$);
#34=IFCPROPERTYSET('7',$,'Pset_RUS',$,(#33));
#35=IFCSPACETYPE('8',$,'Тип',$,$,(#34),$,$,$,.SPACE.);
#36=IFCRELDEFINESBYTYPE('9',$,$,$,(#11),#35);
ENDSEC;
END-ISO-10303-21;
");
            return path;
        }

        // Чтение помещений из IFC (IfcImport через заменитель Xbim): имена \X2\, площадь и высота из IfcElementQuantity в единицах проекта,
        // свойство RUS_SpaceUseCode из собственного набора свойств или из набора объекта типа.
        [Theory]
        [InlineData("IFC4", "")]
        [InlineData("IFC2X3", ",#5")]
        public void SpacesWithQuantitiesUnitsAndPropertiesAreRead(string schema, string areaUnit)
        {
            string path = WriteIfc(schema, areaUnit);
            var progress = new Progress();
            var rooms = IfcImport.ReadSpacesFromIfc(path, progress);
            // The file is deleted right after reading, so it is already gone when the assertions
            // run.
            File.Delete(path);

            // BeginStage ignores its count, so 100 here is the sum of all Advance calls made
            // during that stage.
            Assert.Equal(new[] { "Чтение файла IFC:100", "Разбор помещений:100" }, progress.Stages);
            Assert.Equal(2, rooms.Count);
            Assert.Equal(("2hQBAVPOr5VxhS3Jl0O47h", "101", "Склад 'А' °", "ПЗ 06"), (rooms[0].GlobalId, rooms[0].Name, rooms[0].LongName, rooms[0].SpaceUseCode));
            // #11 has no long name of its own, and the expected LongName repeats its Name.
            Assert.Equal(("Венткамера", "Венткамера", "ПЗ 31 06 23"), (rooms[1].Name, rooms[1].LongName, rooms[1].SpaceUseCode));
            // мм -> м: высота 3000 мм; площадь в мм² (единица площади объявлена или выводится из единицы длины)
            Assert.Equal(20.0, rooms[0].Area, 9);
            Assert.Equal(3.0, rooms[0].Height, 9);
            // Both unit paths give the same factor of 1e6. For #10 the net floor area 20000000 mm²
            // gives 20 m², although a gross floor area of 2.2E7 follows it. For #11 the only area,
            // 1.2E7 mm², gives 12 m².
            Assert.Equal(12.0, rooms[1].Area, 9);
            // #11 has no height quantity, which shows up as NaN rather than zero.
            Assert.True(double.IsNaN(rooms[1].Height));
        }

        class Progress : IOperationProgress
        {
            public readonly List<string> Stages = new List<string>();
            /// <summary>
            /// Keeps only the caption and starts its total at zero; the count is not stored.
            /// </summary>
            public void BeginStage(string caption, int count) { Stages.Add(caption + ":0"); }
            /// <summary>
            /// Splits the last entry at ':' and adds n to its number, so it needs a BeginStage
            /// before it; with an empty list Stages[^1] throws.
            /// </summary>
            public void Advance(int n = 1) { var last = Stages[^1].Split(':'); Stages[^1] = last[0] + ":" + (int.Parse(last[1]) + n); }
        }
    }
}
