/*
 * Exports model data to an Excel workbook: rooms picked from enabled buildings, the enabled
 * buildings themselves and the enabled outdoor installations. The room dialog is shown only when
 * enabled buildings exist, and its format panel is hidden. The export proceeds when at least one
 * of these sources has content.
 */
using System.Collections.Generic;
using System.Linq;

using telrara;
using telrara.Objects;
using telrara.Buses;
using telrara.Operations;
using telrara.Executors;
using categories.BIM;
using System.Windows;
using categories.BaseClasses;
using telrara.Common;

namespace categories.Executors
{
    public class ExportExcelExecutor : telrara.Executors.CExecutor
    {
        public override void initialize()
        {
            base.initialize();
            // Registers the executor for operation code 4102.
            addOperationCode(4102);
        }

        public override void execute(IQuery query)
        {
            var buildings = _model.getObjectsCastSorted<IBuilding>().Where(x => x.IsEnabled).ToList();

            // Stays null when there are no enabled buildings, and ExcelExport receives it as null
            // in that case.
            List<IfcRoomDto> rooms = null;
            if (buildings.Count > 0)
            {
                BcfRoomMappingDialog diag = new BcfRoomMappingDialog(buildings, false);
                diag.HideFormatPanel();
                // Cancelling the room dialog ends the whole export, even when outdoor
                // installations exist.
                if (diag.ShowDialog() != true)
                    return;

                rooms = diag.SelectedRooms;
            }

            var installations = _model.getObjectsCastSorted<IOutdoorInstallation>().Where(x => x.IsEnabled).ToList();

            // Enabled buildings always leave rooms non-null, so this reduces to "no buildings and
            // no installations". A model with only installations skips the room dialog and still
            // exports; buildings with an empty room selection also export.
            if ( (rooms == null || rooms.Count == 0) && (buildings.Count == 0 && installations.Count == 0)
                )
                return;

            if (!SaveExcelFileDialog(out string filename))
                return;
            ExcelExport.Export(filename, rooms, buildings, installations);

            if (MessageBox.Show("Экспорт завершен. Открыть расположение файла?", "Экспорт Excel", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                ShellBus.ShowFileInFolder(filename);
            }
        }

        /// <summary>
        /// Returns true with the chosen path, or false with an empty filename when cancelled.
        /// DefaultExt appends ".xlsx" when the typed name has no extension.
        /// </summary>
        public bool SaveExcelFileDialog(out string filename)
        {
            filename = string.Empty;

            var dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.Title = "Сохранить файл Excel";
            dlg.InitialDirectory = "";
            dlg.DefaultExt = "xlsx";
            dlg.Filter = "Файл Excel|*.xlsx";
            dlg.RestoreDirectory = true;
            dlg.CheckPathExists = true;
            if (dlg.ShowDialog() == true)
            {
                filename = dlg.FileName;
                return true;
            }

            return false;
        }
    }
}
