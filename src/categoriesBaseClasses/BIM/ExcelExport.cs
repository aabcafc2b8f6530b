/*
 * Writes calculated room categories, building categories and outdoor installation categories into
 * one Excel workbook, one sheet per kind. A sheet is created only when its list is non-null and
 * non-empty. Each sheet gets a bold header in row 1, data from row 2 down in input order, and
 * auto-fitted columns. The workbook is then saved to the given file name.
 */
using ClosedXML.Excel;
using telrara.Common;
using categories.BaseClasses;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace categories.BIM
{
    public class ExcelExport
    {
        public static void Export(string filename,
            List<IfcRoomDto> calculatedRooms,
            List<categories.BaseClasses.IBuilding> buildings,
            List<categories.BaseClasses.IOutdoorInstallation> outdoors)
        {
            // The workbook is disposed by the using block after SaveAs, including when saving
            // throws.
            using (var wb = new XLWorkbook())
            {
                // Лист помещений
                if (calculatedRooms != null && calculatedRooms.Count > 0)
                {
                    var ws = wb.Worksheets.Add("Категории помещений");
                    // The row counter starts at the header row and is incremented before each data
                    // row, so the first room lands in row 2.
                    int row = 1;
                    ws.Cell(row, "A").Value = "Здание";
                    ws.Cell(row, "B").Value = "FireCategories Name";
                    ws.Cell(row, "C").Value = "IFC Name";
                    ws.Cell(row, "D").Value = "IFC LongName";
                    ws.Cell(row, "E").Value = "GlobalId";
                    ws.Cell(row, "F").Value = "Категория";
                    ws.Row(1).Style.Font.Bold = true;
                    foreach (var dto in calculatedRooms)
                    {
                        row++;
                        // The building column joins the names of the room parent's chain with ".
                        // ", the same path the room mapping dialog uses for grouping.
                        ws.Cell(row, "A").Value = string.Join(". ", dto.SourceRoom.getParent().GetParentObjectsChain().Select(x => x.Name));
                        ws.Cell(row, "B").Value = dto.SourceRoom.Name;
                        ws.Cell(row, "C").Value = dto.Name;
                        ws.Cell(row, "D").Value = dto.LongName;
                        ws.Cell(row, "E").Value = dto.GlobalId;
                        ws.Cell(row, "F").Value = dto.Category;
                    }
                    // Column widths are fitted after all rows are written, so they cover the
                    // longest value.
                    ws.Columns().AdjustToContents();
                }

                // Лист зданий
                if (buildings != null && buildings.Count > 0)
                {
                    var ws = wb.Worksheets.Add("Категории зданий");
                    int row = 1;
                    ws.Cell(row, "A").Value = "Здание";
                    ws.Cell(row, "B").Value = "Категория";
                    ws.Row(1).Style.Font.Bold = true;
                    foreach (var b in buildings)
                    {
                        row++;
                        ws.Cell(row, "A").Value = b.Name;
                        // bcUnknown is written as a fixed text instead of its localized name;
                        // every other category uses ToLocalizedString.
                        ws.Cell(row, "B").Value = b.Category == categories.BaseClasses.TBuildingCategory.bcUnknown ? "не категорируется" : b.Category.ToLocalizedString();
                    }
                    ws.Columns().AdjustToContents();
                }

                // Лист наружных установок
                if (outdoors != null && outdoors.Count > 0)
                {
                    var ws = wb.Worksheets.Add("Категории наружных установок");
                    int row = 1;
                    ws.Cell(row, "A").Value = "Наружная установка";
                    ws.Cell(row, "B").Value = "Категория";
                    ws.Row(1).Style.Font.Bold = true;
                    foreach (var o in outdoors)
                    {
                        row++;
                        ws.Cell(row, "A").Value = o.Name;
                        ws.Cell(row, "B").Value = o.Category.ToLocalizedString();
                    }
                    ws.Columns().AdjustToContents();
                }

                // The file is saved regardless of which sheets were created.
                wb.SaveAs(filename);
            }
        }
    }
}
