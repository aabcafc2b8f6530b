/*
 * Imports spaces from an IFC file into model rooms. The file is read inside a progress dialog, and
 * any exception is captured there and shown afterwards. A mapping dialog then pairs each space
 * with an existing room or marks it as new. ApplyMappings writes IFC identification onto every
 * target room; new rooms are created under one lazily created building and also get size, name and
 * category. The objects are created by sending queries on MessageBus and reading the result back
 * from the query's "Object" parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using telrara;
using telrara.Buses;
using telrara.Common;
using telrara.Controls.Dialogs;
using telrara.Executors;
using telrara.Objects;
using telrara.Operations;
using categories.BaseClasses;
using categories.BIM;
using categories.Controls.Dialogs;

namespace categories.Executors
{
    public class ImportIfcExecutor : CExecutor
    {
        public override void initialize()
        {
            base.initialize();
            // Registers the executor for operation code 4100.
            addOperationCode(4100);
        }

        public override void execute(IQuery query)
        {
            if (!OpenIfcFile(out string filename))
                return;

            // Both variables are assigned inside the progress callback and inspected only after
            // StartProgress returns.
            List<IfcRoomDto> spaces = null;
            Exception importError = null;

            // Forwards the reader's sub-progress start and increments to the progress dialog; the
            // third callback advances the main bar by one step.
            DialogOperationProgress progress = new DialogOperationProgress(
                CategoriesProgressDialog.StartSubProgress,
                CategoriesProgressDialog.IncSubProgress,
                () => CategoriesProgressDialog.IncProgress(1));

            CategoriesProgressDialog.StartProgress("FireCategories", "Импорт IFC", 2, false, true, _model, () =>
            {
                try
                {
                    spaces = IfcImport.ReadSpacesFromIfc(filename, progress);
                    CategoriesProgressDialog.IncProgress(1);
                }
                catch (Exception ex)
                {
                    // The exception is stored rather than rethrown so it can be reported with its
                    // stack trace once the progress dialog is done.
                    importError = ex;
                }
            });

            if (importError != null)
            {
                ErrorMessageDialog.ShowErrorMessageWithStackTrace(importError, "Ошибка импорта IFC");
                return;
            }

            // A null result without an error ends silently, while an empty list below shows a
            // message.
            if (spaces == null)
                return;

            if (spaces.Count == 0)
            {
                System.Windows.MessageBox.Show("Нет помещений для импорта", "Импорт IFC", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                return;
            }

            // Candidate rooms are every IRoom descendant of each building, in sorted building
            // order, with rooms inside a building ordered by DefaultOrderedObjectsComparer.
            var existingRooms = _model.getObjectsCastSorted<IBuilding>()
                .SelectMany(b => b.GetAllChildsCast<IRoom>()
                    .OrderBy(x => x, new CCommonFunctions.DefaultOrderedObjectsComparer<IRoom>())
                )
                .ToList();

            IfcRoomMappingDialog mappingDialog = new IfcRoomMappingDialog(spaces, filename, existingRooms);
            if (mappingDialog.ShowDialog() != true)
                return;

            // Mappings are applied only when the dialog is confirmed.
            ApplyMappings(mappingDialog.Result);
        }

        /// <summary>
        /// Результат диалога сопоставления: новые помещения (в новом здании), их IFC-идентификация, площади, высоты, имена и категории.
        /// </summary>
        public void ApplyMappings(IfcImportResult result)
        {
            // With no mappings nothing is created and no messages are sent.
            if (result.Mappings.Any())
            {
                // One building shared by all new rooms, created when the first new room needs it.
                // It stays null when every mapping targets an existing room.
                IBuilding parentBuilding = null;

                foreach (var mapping in result.Mappings)
                {
                    IfcRoomDto ifcRoom = mapping.Source;

                    bool isNewRoom = result.CreateNewBuilding || mapping.TargetRoom == null; // «Создать новое здание»: сопоставления диалога не берутся
                    if (isNewRoom)
                    {
                        if (parentBuilding == null)
                            parentBuilding = CreateBuilding();

                        // The mapping's TargetRoom is replaced, so the steps below treat new and
                        // existing rooms the same.
                        mapping.TargetRoom = CreateRoom(parentBuilding);
                    }

                    // An existing IfcIdentification child is reused, otherwise one is created with
                    // the room as parent. Its five fields are overwritten on every import, for
                    // existing rooms as well.
                    IIfcIdentification ifcData = mapping.TargetRoom.getChildCast<IIfcIdentification>() ?? CreateIfcProps(mapping.TargetRoom);

                    ifcData.Guid = ifcRoom.GlobalId;
                    ifcData.Name = ifcRoom.Name;
                    ifcData.LongName = ifcRoom.LongName;
                    ifcData.Area = ifcRoom.Area;
                    ifcData.Height = ifcRoom.Height;

                    // Existing rooms keep their own area, height, name and category; only their
                    // IFC data changes.
                    if (isNewRoom)
                    {
                        // A NaN or non-positive area leaves the room's default. The value is
                        // written only if "Square" is a CDoubleProperty.
                        if (!double.IsNaN(ifcRoom.Area) && ifcRoom.Area > 0)
                        {
                            if (mapping.TargetRoom.getProperty("Square") is CDoubleProperty squareProperty)
                                squareProperty.setValue(ifcRoom.Area);
                        }

                        if (!double.IsNaN(ifcRoom.Height) && ifcRoom.Height > 0)
                        {
                            if (mapping.TargetRoom.getProperty("Height") is CDoubleProperty heightProperty)
                                heightProperty.setValue(ifcRoom.Height);

                            // CoverLowLevel gets the same value as the room height.
                            if (mapping.TargetRoom.getProperty("CoverLowLevel") is CDoubleProperty coverLowLevelProperty)
                                coverLowLevelProperty.setValue(ifcRoom.Height);
                        }

                        // With Name "101", LongName "Office" and separator " - ", "NameLongName"
                        // gives "101 - Office" and "LongNameName" gives "Office - 101". An unknown
                        // or null pattern falls back to Name.
                        switch (result.RoomNamePattern)
                        {
                            case "NameOnly":
                                mapping.TargetRoom.Name = ifcRoom.Name;
                                break;
                            case "LongNameOnly":
                                mapping.TargetRoom.Name = ifcRoom.LongName;
                                break;
                            case "NameLongName":
                                mapping.TargetRoom.Name = ifcRoom.Name + result.RoomNameSeparator + ifcRoom.LongName;
                                break;
                            case "LongNameName":
                                mapping.TargetRoom.Name = ifcRoom.LongName + result.RoomNameSeparator + ifcRoom.Name;
                                break;
                            default:
                                mapping.TargetRoom.Name = ifcRoom.Name;
                                break;
                        }

                        // rcUnknown means no category was chosen, so the room's category stays as
                        // it is.
                        if (mapping.CategoryByUser != TRoomCategory.rcUnknown)
                            mapping.TargetRoom.setPropertyValue("CategoryByUser", mapping.CategoryByUser); // через свойство: OnChange переносит её в Category
                    }
                }

                // Message 2 is sent even when parentBuilding is null; query 33 with the building
                // as "Object" follows only when a building was created.
                MessageBus.sendMessage(2, parentBuilding);
                if (parentBuilding != null)
                    MessageBus.sendQuery(new CQuery(33, "Object", parentBuilding));
            }
        }

        /// <summary>
        /// Returns true with the chosen path, or false with an empty filename when cancelled.
        /// CheckFileExists allows only an existing file.
        /// </summary>
        public bool OpenIfcFile(out string filename)
        {
            filename = string.Empty;

            var dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Title = "Открыть файл IFC";
            dlg.InitialDirectory = "";
            dlg.DefaultExt = "ifc";
            dlg.Filter = "Industry Foundation Classes|*.ifc";
            dlg.RestoreDirectory = true;
            dlg.CheckFileExists = true;
            dlg.CheckPathExists = true;
            if (dlg.ShowDialog() == true)
            {
                filename = dlg.FileName;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sends query code 1 with class name "CBuilding" and returns whatever the handler stored
        /// under "Object"; no parent is set here.
        /// </summary>
        private IBuilding CreateBuilding()
        {
            var q = new CQuery(1, "ClassName", "CBuilding");
            MessageBus.sendQuery(q);
            return q.getParameter<IBuilding>("Object");
        }

        /// <summary>
        /// Obtains a "CRoom" the same way as CreateBuilding, then attaches it to the given building
        /// with setParent.
        /// </summary>
        private IRoom CreateRoom(IBuilding parentBuilding)
        {
            var q = new CQuery(1, "ClassName", "CRoom");
            MessageBus.sendQuery(q);
            IRoom room = q.getParameter<IRoom>("Object");
            room.setParent(parentBuilding);
            return room;
        }

        /// <summary>
        /// Unlike CreateRoom, the parent is passed as a "Parent" query parameter instead of being
        /// set on the returned object.
        /// </summary>
        private IIfcIdentification CreateIfcProps(IRoom parentRoom)
        {
            var q = new CQuery(1);
            q.setParameter("ClassName", "IfcIdentification");
            q.setParameter("Parent", parentRoom);
            MessageBus.sendQuery(q);
            return q.getParameter<IIfcIdentification>("Object");
        }
    }
}
