/*
 * Handles saving, save-as, opening and the unsaved-changes check for project files, with execute
 * sending each query code to a private handler. Save and open first settle a file name from
 * ParameterBus, the query or a file dialog. They then hand the package work to runInBackground,
 * whose continuation runs onSaveCallback or onOpenCallback to end the long-operation state,
 * refresh the recent-file list and update the window title. A project file holds the parts
 * objects.xml, data.csv and manifest.txt plus one part per resource key; writeProject writes them
 * in order and readProject reads them back. State is shared through ParameterBus, mainly
 * ProjectFileName, ProjectName and IsModelChanged.
 */
using System;
using System.IO;
using System.IO.Packaging;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;

using telrara.Objects;
using telrara.Data;
using telrara.Info;
using telrara.Buses;
using telrara.Utils;
using telrara.Helpers;
using telrara.Project;
using telrara.Properties;

using Microsoft.Win32;


namespace telrara.Executors
{
    public class telraraProjectRoutinsExecutor : CExecutor
    {
        public override void initialize()
        {
            // Registers the four query codes that execute handles. Any other code reaching execute
            // matches no case and is ignored.
            base.initialize();
            addOperationCode((int)QueryCode.SAVE_PROJECT);
            addOperationCode((int)QueryCode.SAVE_AS_PROJECT);
            addOperationCode((int)QueryCode.OPEN_PROJECT);
            addOperationCode((int)QueryCode.CHECK_MODEL_CHANGES_SAVED);
        }

        public override void execute(IQuery query)
        {
            if (query == null) return;

            switch (query.OperationCode)
            {
                case (int)QueryCode.SAVE_PROJECT:
                    saveProject(query);
                    break;
                case (int)QueryCode.SAVE_AS_PROJECT:
                    saveAsProject(query);
                    break;
                case (int)QueryCode.OPEN_PROJECT:
                    openProject(query);
                    break;
                case (int)QueryCode.CHECK_MODEL_CHANGES_SAVED:
                    checkModelChangesSaved(query);
                    break;
            }
        }

        private void saveProject(IQuery query)
        {
            MessageBus.sendMessage((int)MessageCode.SELECT_OBJECT_IN_GUI, null);

            string FullFileName = ParameterBus.getParameter<string>("ProjectFileName", string.Empty);
            // With no stored file name the save becomes a save-as, so the first save of a new
            // project shows the dialog.
            if (string.IsNullOrWhiteSpace(FullFileName))
            {
                saveAsProject(query);
                return;
            }

            // This try covers only the start of the background save. Exceptions thrown while the
            // file is written are handled inside saveProjectAction on the worker thread.
            try
            {
                // IsAutoSaveProject defaults to false, and it redirects the write to a .backup
                // file beside the project.
                bool IsAutoSaveProject = query.getParameter<bool>("IsAutoSaveProject", false);
                saveProject(FullFileName, IsAutoSaveProject);
            }
            catch (Exception e)
            {
                MessageBox.Show(Resources.SaveProjectError + ": " + e.Message);
            }
        }

        private void saveAsProject(IQuery query)
        {
            MessageBus.sendMessage((int)MessageCode.SELECT_OBJECT_IN_GUI, null);

            // The extension defaults to xml. The last file name seeds both the dialog's folder and
            // its file name; with none stored, both stay empty.
            string FileExtension = ParameterBus.getParameter<string>("ProjectFileExtension", "xml");
            string LastSaveFileName = ParameterBus.getParameter<string>("ProjectFileName", string.Empty);
            string LastSaveFolder = string.Empty;
            if (!string.IsNullOrWhiteSpace(LastSaveFileName))
            {
                LastSaveFolder = Path.GetDirectoryName(LastSaveFileName);
            }

            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog.InitialDirectory = LastSaveFolder;
            saveFileDialog.FileName = LastSaveFileName;
            saveFileDialog.DefaultExt = "." + FileExtension;
            // With extension xml this gives DefaultExt ".xml" and the filter "(.xml)|*.xml".
            saveFileDialog.Filter = string.Format("(.{0})|*.{0}", FileExtension);
            bool? result = saveFileDialog.ShowDialog();

            // Negating a bool? keeps null, so "!result ?? true" is true both for false (dismissed)
            // and for null. The flag is what checkModelChangesSaved reads back from its
            // SAVE_PROJECT query.
            if (!result ?? true)
            {
                query.setParameter("IsOperationCancelled", true);
            }

            if (!result ?? true) return;

            try
            {
                // A save-as is never an autosave, so a successful write makes the chosen file the
                // current project.
                saveProject(saveFileDialog.FileName, false);
            }
            catch (Exception e)
            {
                MessageBox.Show(Resources.SaveProjectError + ": " + e.Message);
            }
        }

        private void openProject(IQuery query)
        {
            // A FileName parameter skips the dialog entirely. If the dialog is dismissed, the
            // method returns without setting IsOperationCancelled, unlike save-as.
            string FullFileName = query.getParameter<string>("FileName", string.Empty);

            if (string.IsNullOrWhiteSpace(FullFileName))
            {
                string FileExtension = ParameterBus.getParameter<string>("ProjectFileExtension", "xml");
                string LastSaveFileName = ParameterBus.getParameter<string>("ProjectFileName", string.Empty);
                string LastSaveFolder = string.Empty;
                if (!string.IsNullOrWhiteSpace(LastSaveFileName))
                {
                    LastSaveFolder = Path.GetDirectoryName(LastSaveFileName);
                }

                Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
                openFileDialog.InitialDirectory = LastSaveFolder;
                openFileDialog.FileName = LastSaveFileName;
                openFileDialog.DefaultExt = "." + FileExtension;
                openFileDialog.Filter = string.Format("(.{0})|*.{0}", FileExtension);
                bool? result = openFileDialog.ShowDialog();

                if (!result ?? true) return;

                FullFileName = openFileDialog.FileName;
            }

            try
            {
                openProject(FullFileName);
            }
            catch (Exception e)
            {
                MessageBox.Show(Resources.OpenProjectError + ": " + e.Message);
            }
        }

        private void saveProject(string fileName, bool IsAutoSaveProject)
        {
            // The long-operation start is sent before the task begins. The matching end is sent
            // only from onSaveCallback.
            MessageBus.sendQuery((int)QueryCode.SET_LONG_OPERATION_START);

            runInBackground(() => 
            { 
                saveProjectAction(fileName, IsAutoSaveProject); 
            }, onSaveCallback);
        }

        /// <summary>
        /// runInBackground continues on TaskScheduler.Default, so this runs on a pool thread. That
        /// is why the title update is posted to the application dispatcher. The other messages here
        /// are sent directly from the pool thread.
        /// </summary>
        private void onSaveCallback()
        {
            MessageBus.sendQuery((int)QueryCode.SET_LONG_OPERATION_END);
            updateLastFileList();
            Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                MessageBus.sendMessage((int)MessageCode.UPDATE_WINDOW_TITLE);
            }));
            MessageBus.sendMessage((int)MessageCode.PROJECT_SAVE_FINISHED);
        }


        /// <summary>
        /// The model and records are cleared on the calling thread before the background read
        /// starts. A file that later fails the version check therefore leaves an empty model.
        /// </summary>
        private void openProject(String fileName)
        {
            MessageBus.sendQuery((int)QueryCode.CLEAR_MODEL);
            MessageBus.sendQuery((int)QueryCode.REMOVE_ALL_RECORDS);

            Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                MessageBus.sendMessage((int)MessageCode.UPDATE_WINDOW_TITLE);
            }));

            MessageBus.sendQuery((int)QueryCode.SET_LONG_OPERATION_START);
            // IS_LONG_OPERATION_PROCESSING stays true until onOpenCallback resets it, whether or
            // not the read succeeded.
            ParameterBus.setParameter("IS_LONG_OPERATION_PROCESSING", true);

            runInBackground(() => { openProjectAction(fileName); }, onOpenCallback);
        }

        private void onOpenCallback()
        {
            MessageBus.sendQuery((int)QueryCode.SET_LONG_OPERATION_END);
            ParameterBus.setParameter("IS_LONG_OPERATION_PROCESSING", false);
            updateLastFileList();
            MessageBus.sendMessage((int)MessageCode.PROJECT_OPEN_FINISHED);
            Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                MessageBus.sendMessage((int)MessageCode.UPDATE_WINDOW_TITLE);
            }));


            // The undo and redo stacks are reset after the load, so undo cannot step back into the
            // previous project.
            MessageBus.sendQuery((int)QueryCode.RESET_UNDO_REDO_STACKS);

            System.GC.Collect();
        }

        private void safeSaveTryCount(System.Action action, string fileName)
        {
            // With a 2000 ms budget over 5 tries, sleepTime is 400 ms. That allows up to five
            // attempts with four 400 ms pauses between them, at most 1600 ms of waiting.
            Int32 timeout = 2000;
            Int32 tryCount = 5;
            Int32 tryCounter = 0;
            System.Exception currentExc = null;

            Int32 sleepTime = timeout / tryCount;

            while (tryCount > 0 && sleepTime > 0)
            {
                try
                {
                    // tryCounter counts attempts actually made and feeds the log and the message.
                    // A success clears any earlier exception before leaving the loop.
                    tryCounter++;
                    action.Invoke();
                    currentExc = null;
                    break;
                }
                catch (System.Exception e)
                {
                    currentExc = e;
                }

                // No pause follows the last attempt, because tryCount is 1 at that point.
                if (sleepTime > 0 && tryCount > 1)
                {
                    System.Threading.Thread.Sleep(sleepTime);
                }
                tryCount--;
            }

            // After every attempt has failed, the error is logged and shown on the main thread,
            // then rethrown. The rethrow stops writeProject before it writes any later part.
            if (currentExc != null)
            {
                LogBus.Error(currentExc, $"Не удалось сохранить файл {fileName}. Попыток: {tryCounter}");
                ThreadHelper.RunInMainThreadWait(() => MessageBox.Show($"Не удалось сохранить файл {fileName}. Попыток: {tryCounter}", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error));
                throw currentExc;
            }
        }

        private void saveProjectAction(string fileName, bool IsAutoSaveProject)
        {
            // A blank name writes nothing. An autosave of "C:\p\plan.xml" goes to
            // "C:\p\plan.xml.backup", so the real project file is left untouched.
            if (string.IsNullOrWhiteSpace(fileName)) return;

            if (IsAutoSaveProject)
            {
                fileName += ".backup";
            }

            // Write errors are caught here and shown with the main window as owner. In most cases
            // the background task therefore does not fault and runInBackground logs nothing.
            try
            {
                writeProject(fileName, IsAutoSaveProject);
            }
            catch (Exception e)
            {
                ThreadHelper.RunInMainThreadWait(() => 
                {
                    Window mainWindow = ParameterBus.getParameter<Window>("MainWindow", null);
                    string msg = Resources.SaveProjectError + ": " + e.Message;
                    MessageBox.Show(mainWindow, msg);
                });
            }
        }

        /// <summary>
        /// Запись объектов, записей, сведений о программе и ресурсов в пакет проекта
        /// </summary>
        private void writeProject(string fileName, bool IsAutoSaveProject)
        {
            ProjectPackageManager packageManager = new ProjectPackageManager();

            updateProgress("SavingProject", 0);

            // The same object list is used for serialization and later for the resource scan, so
            // both see one snapshot.
            List<IObject> allObjects = _model.getAllObjects();

            string tempFolder = Path.GetTempPath();
            // Each serialized part goes through its own random temp file, which is deleted once
            // its stream is closed.
            string tempFileName = tempFolder + Path.GetRandomFileName();
            
            // Сериализация объектов
            using (FileStream objectStream = new FileStream(tempFileName, FileMode.Create))
            {
                // Директива позволяет выполнить закрытие объекта FileStream.
                ObjectListSerializer objectSerializer = new XmlObjectListSerializer();
                objectSerializer.serialize(allObjects, objectStream, onSaveObjectsProgress);

                // Only this first part decides whether a new package is created. Every later part
                // is written with the replace call, since the file exists by then.
                if (File.Exists(fileName))
                {
                    safeSaveTryCount(() => { packageManager.saveToPackageReplaceExisting(fileName, "/objects.xml", objectStream); }, fileName);
                }
                else
                {
                    packageManager.saveToNewPackage(fileName, "/objects.xml", objectStream);
                }
            }

            File.Delete(tempFileName);

            // Загружаем записи
            CQuery loadDataQuery = new CQuery((int)QueryCode.GET_ALL_DATA);
            // The records come back in the query's Data parameter, keyed by name, as lists of
            // IDataRecord.
            MessageBus.sendQuery(loadDataQuery);
            Dictionary<string, List<IDataRecord>> Data = loadDataQuery.getParameter<Dictionary<string, List<IDataRecord>>>("Data");

            tempFileName = tempFolder + Path.GetRandomFileName();

            // Сериализация данных
            using (FileStream dataStream = new FileStream(tempFileName, FileMode.Create))
            {
                // Директива позволяет выполнить закрытие объекта FileStream.
                DataSerializer dataSerializer = new CSVDataSerializer();
                dataSerializer.serialize(Data, dataStream, onSaveDataProgress);

                safeSaveTryCount(() => { packageManager.saveToPackageReplaceExisting(fileName, "/data.csv", dataStream); }, fileName);
            }

            File.Delete(tempFileName);

            // Сериализация файла с информацией про программу - данные по которой установлен.
            Dictionary<string, string> projectInfo = getProjectInfo();
            using (MemoryStream projectInfoStream = new MemoryStream())
            {
                // Директива позволяет выполнить закрытие объекта StreamWriter.
                using (StreamWriter sw = new StreamWriter(projectInfoStream))
                {
                    foreach (KeyValuePair<string, string> info in projectInfo)
                    {
                        // Each manifest line has the form "Key = Value", the form readProject
                        // splits on '='.
                        sw.WriteLine(info.Key + " = " + info.Value);
                    }
                    sw.Flush();
                    // The stream is rewound after flushing so the package manager reads the
                    // manifest from its start rather than from the end of what was written.
                    projectInfoStream.Position = 0;
                    safeSaveTryCount(() => { packageManager.saveToPackageReplaceExisting(fileName, "/manifest.txt", projectInfoStream); }, fileName);
                }
            }

            System.GC.Collect();

            // Сбор ресурсов
            Dictionary<string, string> resources = new Dictionary<string, string>();
            // The keys of this dictionary are the part names that survive removeNonUsingParts. The
            // three fixed parts are seeded so they are never removed.
            resources.Add("/objects.xml", "/objects.xml");
            resources.Add("/data.csv", "/data.csv");
            resources.Add("/manifest.txt", "/manifest.txt");

            List<string> partNames = new List<string>();
            List<string> fileNames = new List<string>();

            // Each pair names a source part (the clone prototype's key) and a target part (the
            // clone's own key), to be copied inside the package.
            List<KeyValuePair<string, string>> dublicateParts = new List<KeyValuePair<string, string>>();
            
            for (int i = 0; i < allObjects.Count; i++)
            {
                IObject obj = allObjects[i];
                CResourceProperty[] resourceProperties = obj.getProperties<CResourceProperty>();
                if (resourceProperties != null)
                {
                    foreach (CResourceProperty resourceProperty in resourceProperties)
                    {
                        if (obj.isPropertySerializable(resourceProperty))
                        {
                            string resourceKey = resourceProperty.getResourceKey();
                            string resourcePath = resourceProperty.getResourcePath();

                            // A cloned resource whose file is missing on disk is copied from its
                            // prototype's part instead. The prototype key is cleared once the pair
                            // is recorded.
                            if (!File.Exists(resourcePath) && !string.IsNullOrWhiteSpace(resourceProperty.ClonePrototypeResourceKey))
                            {
                                dublicateParts.Add(new KeyValuePair<string, string>("/" + resourceProperty.ClonePrototypeResourceKey, "/" + resourceKey));
                                resourceProperty.ClonePrototypeResourceKey = string.Empty;
                            }

                            // Only resources whose file exists are written. A key whose file is
                            // missing is still added to the kept set below, so its existing part
                            // stays in the package.
                            if (!string.IsNullOrWhiteSpace(resourcePath) && File.Exists(resourcePath))
                            {
                                partNames.Add("/" + resourceKey);
                                fileNames.Add(resourcePath);
                            }

                            // The ContainsKey check stops Dictionary.Add from throwing when
                            // several properties share a key. partNames itself is not
                            // deduplicated.
                            if (!string.IsNullOrWhiteSpace(resourceKey) && !resources.ContainsKey("/" + resourceKey))
                            {
                                resources.Add("/" + resourceKey, resourcePath);
                            }
                        }
                    }
                }

                CResourceListProperty resourceListProperty = obj.getProperty<CResourceListProperty>();
                // List resources follow the same two rules, kept-set and write-if-file-exists, but
                // have no clone-prototype handling.
                if (resourceListProperty != null && obj.isPropertySerializable(resourceListProperty))
                {
                    foreach (KeyValuePair<string, string> resource in resourceListProperty.getValue())
                    {
                        string resourceKey = resource.Key;
                        string resourcePath = resource.Value;

                        if (!string.IsNullOrWhiteSpace(resourcePath) && File.Exists(resourcePath))
                        {
                            partNames.Add("/" + resourceKey);
                            fileNames.Add(resourcePath);
                        }

                        if (!string.IsNullOrWhiteSpace(resourceKey) && !resources.ContainsKey("/" + resourceKey))
                        {
                            resources.Add("/" + resourceKey, resourcePath);
                        }
                    }
                }
            }

            // Сохранение ресурсов
            safeSaveTryCount(() => { packageManager.saveToPackageReplaceExisting(fileName, partNames.ToArray(), fileNames.ToArray(), onSaveResourcesProgress); }, fileName);

            // Копирование дублированных ресурсов
            safeSaveTryCount(() => { packageManager.dublicateParts(fileName, dublicateParts); }, fileName);

            // Удаление неиспользуемых ресурсов
            safeSaveTryCount(() => { packageManager.removeNonUsingParts(fileName, resources.Keys); }, fileName);

            // An autosave leaves ProjectFileName, ProjectName and IsModelChanged alone, so the
            // backup never becomes the current project and the changes still count as unsaved.
            if (!IsAutoSaveProject)
            {
                // Устанавливаем информацию о проекте
                FileInfo fileInfo = new FileInfo(fileName);
                // The extension is cut at its first match, so "plan.v2.xml" gives "plan.v2". A
                // name without an extension has an empty Extension, IndexOf returns 0 and the name
                // becomes empty.
                string shortFileName = fileInfo.Name.Substring(0, fileInfo.Name.IndexOf(fileInfo.Extension));

                ParameterBus.setParameter("ProjectFileName", fileName);
                ParameterBus.setParameter("ProjectName", shortFileName);

                ParameterBus.setParameter("IsModelChanged", false);
            }

            updateProgress("SavingProject", 100);
        }

        private void onSaveObjectsProgress(Int32 progress)
        {
            // Saving progress is split into three bands: objects fill 0 to 20, records 20 to 80
            // and resources 80 to 100. For example, records at 50 percent report 20 + 30 = 50.
            updateProgress("SavingProject", (Int32)(progress * 0.2));
        }

        private void onSaveDataProgress(Int32 progress)
        {
            updateProgress("SavingProject", (Int32)(20 + (progress * 0.6)));
        }

        private void onSaveResourcesProgress(Int32 progress)
        {
            updateProgress("SavingProject", (Int32)(80 + (progress * 0.2)));
        }


        private void saveResources()
        {
        }

        private void openProjectAction(string fileName)
        {
            // This runs on the worker thread. Read errors are caught and shown here, and a false
            // result from readProject means the manifest's minimum version is above this
            // program's.
            if (string.IsNullOrWhiteSpace(fileName)) return;

            try
            {
                if (!readProject(fileName))
                {
                    MessageBox.Show("ProgramVersionError");
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(Resources.OpenProjectError + ": " + e.Message);
            }
        }

        /// <summary>
        /// Чтение пакета проекта в модель и записи; false - файл более новой версии программы
        /// </summary>
        private bool readProject(string fileName)
        {
            updateProgress("LoadingProject", 0);

            // Stays empty when the package has no manifest, and checkProgramVersion then accepts
            // the file.
            Dictionary<string, string> projectInfo = new Dictionary<string, string>();

            // Открываем Zip пакет
            using (ZipPackage projectPackage = (ZipPackage)Package.Open(fileName, FileMode.Open, FileAccess.Read))
            {
                // Читаем файл с описанием проекта
                if (projectPackage.PartExists(new Uri("/manifest.txt", UriKind.Relative)))
                {
                    Stream projectInfoStream = projectPackage.GetPart(new Uri("/manifest.txt", UriKind.Relative)).GetStream();
                    if (projectInfoStream.CanSeek) projectInfoStream.Position = 0;

                    // Директива позволяет выполнить закрытие объекта StreamReader.
                    using (StreamReader reader = new StreamReader(projectInfoStream))
                    {
                        string str;
                        while ((str = reader.ReadLine()) != null)
                        {
                            // The line "MinProgramVersion = 2.10" gives key "MinProgramVersion"
                            // and value "2.10". Text after a second '=' is dropped, and a repeated
                            // key makes Add throw, which openProjectAction reports.
                            string[] columns = str.Split('=');
                            if (columns.Length >= 2)
                            {
                                string key = columns[0].Trim();
                                string value = columns[1].Trim();
                                projectInfo.Add(key, value);
                            }
                        }
                    }
                }
            }

            // The version is checked before any object is read, using only the manifest from the
            // first package opening.
            if (!checkProgramVersion(projectInfo))
            {
                ParameterBus.setParameter("IsModelChanged", false);
                updateProgress("LoadingProject", 100);
                return false;
            }

            // Открываем Zip пакет
            using (ZipPackage projectPackage = (ZipPackage)Package.Open(fileName, FileMode.Open, FileAccess.Read))
            {
                // Открываем объекты
                Stream objectsStream = projectPackage.GetPart(new Uri("/objects.xml", UriKind.Relative)).GetStream();
                // Unlike the record parts, objects.xml is fetched without an existence check.
                // GetPart throws when the part is absent, and the whole open fails.
                if (objectsStream.CanSeek) objectsStream.Position = 0;

                // Десериализуем файл формата xml. Кодировка берется из заголовка xml-файла/
                ObjectListSerializer objectSerializer = new XmlObjectListSerializer();
                objectSerializer.deserialize(objectsStream, onLoadObjectsProgress);
            }

            // Устанавливаем текущим первый объект
            MessageBus.sendQuery((int)QueryCode.SET_CURSOR_TO_DEFAULT_OBJECT);

            // Resource extraction has to follow deserialization because it walks the objects now
            // in the model.
            extractResources(fileName);

            // Устанавливаем информацию о проекте
            FileInfo fileInfo = new FileInfo(fileName);
            string shortFileName = fileInfo.Name.Substring(0, fileInfo.Name.IndexOf(fileInfo.Extension));

            ParameterBus.setParameter("ProjectFileName", fileName);
            ParameterBus.setParameter("ProjectName", shortFileName);

            // Загружаем записи
            MessageBus.sendQuery((int)QueryCode.GET_RECORDS);

            // One dictionary receives both record formats: data.xml is read first if present, then
            // data.csv into the same dictionary.
            Dictionary<string, List<IDataRecord>> Data = new Dictionary<string, List<IDataRecord>>();

            using (ZipPackage projectPackage = (ZipPackage)Package.Open(fileName, FileMode.Open, FileAccess.Read))
            {
                if (projectPackage.PartExists(new Uri("/data.xml", UriKind.Relative)))
                {
                    PackagePart dataPart = projectPackage.GetPart(new Uri("/data.xml", UriKind.Relative));
                    if (dataPart != null)
                    {
                        Stream dataStream = dataPart.GetStream();
                        if (dataStream.CanSeek) dataStream.Position = 0;

                        // Десериализуем файл формата xml. Кодировка берется из заголовка xml-файла/
                        DataSerializer dataSerializer = new XMLDataSerializer();
                        dataSerializer.deserialize(Data, dataStream, onLoadDataProgress);
                    }
                }
            }

            using (ZipPackage projectPackage = (ZipPackage)Package.Open(fileName, FileMode.Open, FileAccess.Read))
            {
                if (projectPackage.PartExists(new Uri("/data.csv", UriKind.Relative)))
                {
                    // Открываем записи
                    PackagePart dataPart = projectPackage.GetPart(new Uri("/data.csv", UriKind.Relative));
                    if (dataPart != null)
                    {
                        Stream dataStream = dataPart.GetStream();
                        if (dataStream.CanSeek) dataStream.Position = 0;

                        // Десериализуем файл формата csv
                        DataSerializer dataSerializer = new CSVDataSerializer();
                        dataSerializer.deserialize(Data, dataStream, onLoadDataProgress);
                    }
                }
            }

            CQuery setDataQuery = new CQuery((int)QueryCode.SET_ALL_DATA);
            setDataQuery.setParameter("Data", Data);
            // All records gathered from the package are handed over in one SET_ALL_DATA query.
            MessageBus.sendQuery(setDataQuery);

            // The model is marked unchanged only after objects and records have been loaded.
            ParameterBus.setParameter("IsModelChanged", false);
            updateProgress("LoadingProject", 100);
            return true;
        }

        private void extractResources(string fileName)
        {
            try
            {
                // With no objects, nothing is extracted. Any exception is only traced, so opening
                // continues with whatever paths were already updated.
                List<IObject> objects = _model.getAllObjects();
                if (objects == null || objects.Count == 0)
                {
                    return;
                }

                ProjectPackageManager packageManager = new ProjectPackageManager();

                string programName = ParameterBus.getParameter<string>("ProgramShortName", "telrara");
                // Resources go under the temp folder, for example %TEMP%\telrara\Resources when
                // ProgramShortName is unset.
                string resourcesFolder = Path.Combine(Path.GetTempPath(), programName, "Resources");

                foreach (IObject obj in objects)
                {
                    CResourceProperty[] resourceProperties = obj.getProperties<CResourceProperty>();
                    if (resourceProperties != null)
                    {
                        foreach (CResourceProperty resourceProperty in resourceProperties)
                        {
                            string resourceKey = resourceProperty.getResourceKey();
                            if (string.IsNullOrWhiteSpace(resourceKey)) continue;

                            // A property's path is updated only when extraction yields an existing
                            // file; otherwise it keeps its saved path.
                            string resourcePath = extractResource(packageManager, fileName, resourcesFolder, resourceKey, resourceProperty.getResourcePath());
                            if (!string.IsNullOrWhiteSpace(resourcePath))
                            {
                                resourceProperty.updateResourcePath(resourcePath);
                            }
                        }
                    }

                    CResourceListProperty resourceListProperty = obj.getProperty<CResourceListProperty>();
                    if (resourceListProperty != null)
                    {
                        string[] resourceKeys = resourceListProperty.getResourceKeys();
                        string[] resourcePaths = resourceListProperty.getResourcePaths();
                        
                        // Keys and paths are paired by index, and the loop stops at the shorter
                        // array.
                        for (int index = 0; index < resourceKeys.Length && index < resourcePaths.Length; index++)
                        {
                            if (string.IsNullOrWhiteSpace(resourceKeys[index])) continue;

                            string resourcePath = extractResource(packageManager, fileName, resourcesFolder, resourceKeys[index], resourcePaths[index]);
                            if (!string.IsNullOrWhiteSpace(resourcePath))
                            {
                                resourceListProperty.updateResourcePath(resourceKeys[index], resourcePath);
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine("extractResources: " + exc.Message);
            }
        }

        private string extractResource(ProjectPackageManager packageManager, string packageFileName, string resourcesFolder, string key, string savedPath)
        {
            // Key "res1" with saved path "C:\img\logo.png" extracts to Resources\res1\res1.png.
            // With no readable extension, ".bin" is used; Path.GetExtension can throw
            // ArgumentException on invalid path characters, which keeps the default.
            string extension = ".bin";
            try
            {
                string savedExtension = Path.GetExtension(savedPath);
                if (!string.IsNullOrWhiteSpace(savedExtension))
                {
                    extension = savedExtension;
                }
            }
            catch (System.ArgumentException)
            {
            }

            string copyFolder = Path.Combine(resourcesFolder, key);
            string copySavedPath = Path.Combine(copyFolder, key + extension);

            // A key that resolves outside the resources folder, such as one containing "..", is
            // refused with null and nothing is extracted.
            if (!isPathInsideFolder(copyFolder, resourcesFolder) || !isPathInsideFolder(copySavedPath, copyFolder))
            {
                return null;
            }

            // A file already extracted under the same key and extension is reused and not read
            // from the package again.
            if (!File.Exists(copySavedPath))
            {
                Directory.CreateDirectory(copyFolder);

                // Копируем только нужный ресурс из архива
                packageManager.extractParts(packageFileName, copyFolder, new string[] { key }, new string[] { key + extension });
            }

            if (!File.Exists(copySavedPath))
            {
                return null;
            }
            else
            {
                return copySavedPath;
            }
        }

        private static bool isPathInsideFolder(string path, string folder)
        {
            // The separator is appended so that a sibling such as "Resources2" does not count as
            // inside "Resources". The comparison ignores case.
            string folderFull = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string pathFull = Path.GetFullPath(path);
            return pathFull.StartsWith(folderFull, StringComparison.OrdinalIgnoreCase);
        }

        private void onLoadObjectsProgress(Int32 progress)
        {
            // Loading progress is split into two bands: objects fill 0 to 30 and records 30 to
            // 100. Resource extraction reports nothing.
            updateProgress("LoadingProject", (Int32)(progress * 0.3));
        }

        private void onLoadDataProgress(Int32 progress)
        {
            updateProgress("LoadingProject", (Int32)(30 + (progress * 0.7)));
        }

        private void checkModelChangesSaved(IQuery query)
        {
            // A missing IsModelChanged parameter counts as changed, so the user is asked.
            bool IsModelChanged = ParameterBus.getParameter<bool>("IsModelChanged", true);

            bool IsOperationCancelled = false;

            if (IsModelChanged)
            {
                if (ParameterBus.getParameter<bool>("IsSaveProjectAllowed", true))
                {
                    MessageBoxResult result = MessageBox.Show(Resources.ProjectWasChanged, Resources.SaveChanges, MessageBoxButton.YesNoCancel, MessageBoxImage.Warning);

                    if (result == MessageBoxResult.Yes)
                    {
                        CQuery saveProjectQuery = new CQuery((int)QueryCode.SAVE_PROJECT);
                        MessageBus.sendQuery(saveProjectQuery);
                        // Yes runs a full save. A dismissed save-as dialog comes back as
                        // cancelled, and WaitSaveFinished is set because the writing continues on
                        // a background task.
                        IsOperationCancelled = saveProjectQuery.getParameter("IsOperationCancelled", false);

                        query.setParameter("WaitSaveFinished", true);
                    }
                    if (result == MessageBoxResult.Cancel)
                    {
                        IsOperationCancelled = true;
                    }
                }
                else if (MessageBox.Show(Resources.DemoSaveProjectLimited, Resources.DemoVersion, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                {
                    // When saving is not allowed, a warning is shown instead, and only answering
                    // No cancels the pending operation.
                    IsOperationCancelled = true;
                }
            }

            // No in the save prompt leaves IsOperationCancelled false, so the caller proceeds and
            // discards the changes.
            query.setParameter("IsOperationCancelled", IsOperationCancelled);
        }

        private void updateLastFileList()
        {
            // Сохраняем список последних файлов только в настройках без демо-ограничений
            if (ParameterBus.getParameter<bool>("IsSaveProjectAllowed", true))
            {
                string lastFileName = ParameterBus.getParameter<string>("ProjectFileName", string.Empty);
                // The current file goes first, followed by up to seven stored entries that are
                // neither blank nor equal to it, ignoring case. Current C with stored A, C, B
                // gives C, A, B, written to LastFileName1 to LastFileName3.
                if (string.IsNullOrWhiteSpace(lastFileName)) return;

                List<string> files = new List<string>();
                files.Add(lastFileName);

                for (int i = 1; i <= 7; i++)
                {
                    string LastFileName = ConfigBus.getParameter("LastFileName" + i, string.Empty);
                    if (!string.IsNullOrWhiteSpace(LastFileName) && !LastFileName.Equals(lastFileName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        files.Add(LastFileName);
                    }
                }

                for (int i = 0; i < files.Count; i++)
                {
                    string curFile = files[i];
                    ConfigBus.setParameter("LastFileName" + (i + 1), curFile);
                }
            }
        }

        private void updateProgress(string title, Int32 procent)
        {
            // Title and Message are both the resource string looked up by title. The progress info
            // carries a timeout of 5, which becomes 0 once percent reaches 100.
            IProgressInfo progressInfo = new CProgressInfo();
            progressInfo.Title = Resources.ResourceManager.GetString(title);
            progressInfo.Message = Resources.ResourceManager.GetString(title);
            progressInfo.Procent = procent;
            progressInfo.Timeout = 5;

            if (Helpers.TaskbarProgress.IsSupported)
            {
                IntPtr MainWindowHandle = Process.GetCurrentProcess().MainWindowHandle;

                // Отображаем показатели прогресса на иконке в панели задач окна
                Helpers.TaskbarProgress.SetValue(MainWindowHandle, procent, 100);

                // The taskbar indicator on the main window mirrors the percent and is cleared at
                // 100.
                if (procent >= 100)
                {
                    Helpers.TaskbarProgress.Reset(MainWindowHandle);
                }
            }

            if (procent >= 100)
            {
                progressInfo.Timeout = 0;
            }

            MessageBus.sendMessage((int)MessageCode.SHOW_PROGRESS, progressInfo);
        }

        private Dictionary<string, string> getProjectInfo()
        {
            Dictionary<string, string> projectInfo = new Dictionary<string, string>();
            // These three manifest keys take their values from ParameterBus, each defaulting to
            // "0.00". Only MinProgramVersion is checked when a file is opened.
            projectInfo.Add("ProgramVersion", ParameterBus.getParameter<string>("ProgramVersionString", "0.00"));
            projectInfo.Add("MinProgramVersion", ParameterBus.getParameter<string>("MinProgramVersionString", "0.00"));
            projectInfo.Add("MaxProgramVersion", ParameterBus.getParameter<string>("MaxProgramVersionString", "0.00"));
            return projectInfo;
        }

        private bool checkProgramVersion(Dictionary<string, string> projectInfo)
        {
            if (projectInfo == null)
            {
                return true;
            }

            if (!projectInfo.ContainsKey("MinProgramVersion"))
            {
                return true;
            }

            string minProgramVersionString = projectInfo["MinProgramVersion"];
            if (string.IsNullOrWhiteSpace(minProgramVersionString))
            {
                return true;
            }

            // The manifest value "2.10" gives major 2 and minor 10. A non-numeric or missing part
            // parses as 0.
            string[] versionParts = minProgramVersionString.Split('.');
            int versionHalf1 = 0;
            int versionHalf2 = 0;

            if (versionParts.Length >= 1)
            {
                int.TryParse(versionParts[0], out versionHalf1);
            }

            if (versionParts.Length >= 2)
            {
                int.TryParse(versionParts[1], out versionHalf2);
            }

            int programVersion = ParameterBus.getParameter<int>("ProgramVersion");
            int programSubversion = ParameterBus.getParameter<int>("ProgramSubversion");

            // A program at version 2, subversion 5, rejects minimum "2.10" because 10 > 5, but
            // accepts "1.99" because 1 < 2.
            if (versionHalf1 > programVersion)
            {
                return false;
            }

            if (versionHalf1 == programVersion && versionHalf2 > programSubversion)
            {
                return false;
            }

            return true;
        }

        private static void runInBackground(Action action, Action onFinished)
        {
            // Выполняем Бизнес логику в фоновом потоке
            System.Threading.Tasks.Task task = System.Threading.Tasks.Task.Run(action);

            // Ждем завершения бизнес логики, после чего вызываем onFinished
            task.ContinueWith(finishedTask =>
            {
                // onFinished runs even when the task faulted, so the long-operation end and the
                // callbacks' other steps always happen. The fault is only logged.
                if (finishedTask.IsFaulted)
                {
                    LogBus.Logger.Error(finishedTask.Exception, "Ошибка фоновой операции с проектом");
                }
                onFinished.Invoke();
            }, System.Threading.Tasks.TaskScheduler.Default);
        }
    }
}
