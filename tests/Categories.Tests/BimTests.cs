using System.Collections.Generic;
using System.IO;
using System.Linq;

using categories.BIM;
using telrara.Common;

using Xunit;

namespace Categories.Tests
{
    public class BimTests
    {
        // ImportIfcExecutor: IfcImport.ReadSpacesFromIfc с ходом работ диалога; мм и мм² переводятся в м и м²
        [Theory]
        [InlineData("IFC4", "")]
        [InlineData("IFC2X3", ",#5")]
        public void IfcSpacesAreReadInMetres(string schema, string areaUnit)
        {
            string path = IfcReadTests.WriteIfc(schema, areaUnit);
            var stages = new List<string>();
            var spaces = IfcImport.ReadSpacesFromIfc(path, new DialogOperationProgress((c, n) => stages.Add(c), n => { }));
            File.Delete(path);

            Assert.Equal(new[] { IfcImport.ReadStageCaption, IfcImport.ParseStageCaption }, stages);
            Assert.Equal(new[] { "2hQBAVPOr5VxhS3Jl0O47h", "3hQBAVPOr5VxhS3Jl0O47h" }, spaces.Select(s => s.GlobalId));
            Assert.Equal(new[] { "101", "Венткамера" }, spaces.Select(s => s.Name));
            Assert.Equal(new[] { "Склад 'А' °", "Венткамера" }, spaces.Select(s => s.LongName));
            Assert.Equal(new[] { 20.0, 12.0 }, spaces.Select(s => s.Area), new DoubleEq());
            Assert.Equal(3.0, spaces[0].Height, 9);
            Assert.True(double.IsNaN(spaces[1].Height));
            Assert.Equal(new[] { "ПЗ 31 06 23", "ПЗ 06" }, spaces.Select(s => s.SpaceUseCode));
        }

        class DoubleEq : IEqualityComparer<double>
        {
            public bool Equals(double a, double b) => System.Math.Abs(a - b) < 1e-9;
            public int GetHashCode(double d) => 0;
        }
    }
}
