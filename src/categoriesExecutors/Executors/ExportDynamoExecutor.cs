/*
 * Exports rooms chosen from the model's enabled buildings as a Dynamo script. The same
 * room-mapping dialog used for BCF supplies the rooms and format, a save dialog supplies the path,
 * and DynamoExport writes the file. A cancelled dialog or an empty room selection stops the
 * command before anything is written.
 */
using System.Linq;

using telrara;
using telrara.Buses;
using telrara.Executors;
using telrara.Operations;
using categories.BaseClasses;
using categories.BIM;

namespace categories.Executors
{
    public class ExportDynamoExecutor : CExecutor
    {
        public override void initialize()
        {
            base.initialize();
            // Registers the executor for operation code 4108.
            addOperationCode(4108);
        }

        public override void execute(IQuery query)
        {
            var buildings = _model.getObjectsCastSorted<IBuilding>().Where(x => x.IsEnabled).ToList();

            BcfRoomMappingDialog dialog = new BcfRoomMappingDialog(buildings, true);
            if (dialog.ShowDialog() != true)
                return;

            // An empty selection returns before the save dialog, so the user is never asked for a
            // path with nothing to export.
            if (dialog.SelectedRooms == null || dialog.SelectedRooms.Count == 0)
                return;

            if (!SaveDynFileDialog(out string filename))
                return;

            DynamoExport.Export(filename, dialog.SelectedRooms, dialog.SelectedFormat);

            if (System.Windows.MessageBox.Show("Экспорт завершен. Открыть расположение файла?", "Экспорт Dynamo", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Information) == System.Windows.MessageBoxResult.Yes)
            {
                ShellBus.ShowFileInFolder(filename);
            }
        }

        /// <summary>
        /// Returns true with the chosen path, or false with an empty filename when cancelled.
        /// DefaultExt appends ".dyn" when the typed name has no extension.
        /// </summary>
        public bool SaveDynFileDialog(out string filename)
        {
            filename = string.Empty;

            var dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.Title = "Сохранить скрипт Dynamo";
            dlg.InitialDirectory = "";
            dlg.DefaultExt = "dyn";
            dlg.Filter = "Скрипт Dynamo|*.dyn";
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
