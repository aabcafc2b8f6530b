namespace telrara.Executors
{
    /// <summary>
    /// Класс выполнения автоматической проверки и загрузки обновлений.
    /// </summary>
    public class telraraUpdatesExecutor : CExecutor
    {
        /// <summary>
        /// Инициализирует объект.
        /// </summary>
        public override void initialize()
        {
            base.initialize();

            // Only the CHECK_UPDATES query code is registered, so this executor handles that one
            // query.
            addOperationCode((int)telrara.Info.QueryCode.CHECK_UPDATES);
        }

        /// <summary>
        /// Выполняет запрос.
        /// </summary>
        /// <param name="query">Запрос на выполнение.</param>
        public override void execute(IQuery query)
        {
            // A null query is ignored without any message.
            if (query == null) return;

            string versionUrl = query.getParameter<string>("url", "");

            // Проверим URL. Если он не задан, то проверку версии мы провести не можем
            if (string.IsNullOrWhiteSpace(versionUrl)) return;

            // Unlike the version URL, an empty updates URL does not stop the check; it is passed
            // on to the dialog and download as is.
            string updatesUrl = query.getParameter<string>("UpdatesUrl", "");

            // Проверим на обновление ПО
            string currentProgramName = telrara.Buses.ParameterBus.getParameter<string>("ProgramShortName");

            int currentProgramVersion = telrara.Buses.ParameterBus.getParameter<int>("ProgramVersion");
            int currentProgramSubversion = telrara.Buses.ParameterBus.getParameter<int>("ProgramSubversion");
            int currentProgramBuild = telrara.Buses.ParameterBus.getParameter<int>("ProgramBuild");

            // Any failure while checking, network errors included, is swallowed, so a failed check
            // shows nothing to the user.
            try
            {
                System.Net.HttpWebRequest request = System.Net.WebRequest.Create(versionUrl) as System.Net.HttpWebRequest;
                request.UserAgent = currentProgramName;

                System.IO.StreamReader streamReader = new System.IO.StreamReader(request.GetResponse().GetResponseStream());

                string line = "";

                int counter = 0;

                // If no line matches, these stay 0 and the server version reads as 0.0.0, which is
                // never newer than a non-negative current version.
                int serverProgramVersion = 0;
                int serverProgramSubversion = 0;
                int serverProgramBuild = 0;

                // line starts non-null so the first ReadLine runs; the loop ends when ReadLine
                // returns null at the end of the stream.
                while (null != line)
                {
                    counter++;

                    line = streamReader.ReadLine();

                    // Matching is by prefix, and the first line that begins with the short name is
                    // the only one used.
                    if (!string.IsNullOrWhiteSpace(line) && line.StartsWith(currentProgramName))
                    {
                        // Expected line format is name;version;subversion;build, e.g. "Prog;2;6;0"
                        // gives 2.6.0; fields after the fourth are ignored.
                        var parts = line.Split(new[] { ';' });

                        // A matching line with fewer than four fields ends the search with 0.0.0;
                        // later lines are not tried.
                        if (parts.Length < 4) break;
                                                    
                        // A field that fails to parse sets its part to 0.
                        int.TryParse(parts[1], out serverProgramVersion);
                        int.TryParse(parts[2], out serverProgramSubversion);
                        int.TryParse(parts[3], out serverProgramBuild);

                        break;
                    }//if
                }//while

                // Parts are compared in order: current 2.5.130 against server 2.6.0 is outdated,
                // against server 2.5.129 it is not.
                if (serverProgramVersion > currentProgramVersion ||
                    serverProgramVersion == currentProgramVersion && serverProgramSubversion > currentProgramSubversion ||
                    serverProgramVersion == currentProgramVersion && serverProgramSubversion == currentProgramSubversion && serverProgramBuild > currentProgramBuild)
                {
                    // Текущая версия устарела - предложим пользователю закачать новую
                    string versionName = $"{currentProgramName} {serverProgramVersion}.{serverProgramSubversion}.{serverProgramBuild}";

                    // The skip marker is the exact versionName string saved on NOT_REMIND, so any
                    // newer server version prompts again.
                    var skipVersion = telrara.Buses.ConfigBus.getParameter<string>("SkipUpdatesVersion", "");

                    //Если отметка о пропуске обновления есть и если она соответствует проверяемой версии, то игнарируем её.
                    if (skipVersion == versionName)
                        return;

                    showNeedUpdateMessage(versionName, updatesUrl);
                }//if
            }
            catch (System.Exception)
            {

            }
        }

        /// <summary>
        /// Показывает сообщение о том, что появилась новая версия ПО.
        /// </summary>
        /// <param name="serverProgramName">Серверная версия ПО для вывода пользователю.</param>
        /// <param name="updatesUrl">URL, откуда можно закачать обновления.</param>
        private void showNeedUpdateMessage(string serverProgramName, string updatesUrl)
        {
            // Получим главное окно программы
            System.Windows.Window mainWindow = telrara.Buses.ParameterBus.getParameter<System.Windows.Window>("MainWindow");
            // Without a main window nothing is shown and no download starts.
            if (mainWindow == null) return;

            // Если мы не в потоке диcпетчера, то гоним вызов в нутрь
            if (!mainWindow.Dispatcher.CheckAccess())
            {
                // Invoke is synchronous, so the calling thread waits until the dialog is closed.
                mainWindow.Dispatcher.Invoke(new System.Action<string, string>(showNeedUpdateMessage), serverProgramName, updatesUrl);
                return;
            }

            // Покажем диалог выбора действия пользователю
            telrara.Controls.UpdatesDialog messageBox = new telrara.Controls.UpdatesDialog();

            messageBox.setVersion(serverProgramName);

            messageBox.ShowDialog();

            var result = messageBox.getDialogResult();

            // LATER stores no marker, so the next check asks again.
            if (telrara.Controls.UpdatesDialog.UpdatesDialogResult.LATER == result)
                return;

            if (telrara.Controls.UpdatesDialog.UpdatesDialogResult.NOT_REMIND == result)
            {
                // The saved value must keep the format built in execute, or the skip comparison
                // never matches.
                telrara.Buses.ConfigBus.setParameter("SkipUpdatesVersion", serverProgramName);
                return;
            }

            // Будем скачивать обновления
            System.Threading.Tasks.Task.Run(() =>
            {
                // The download runs off the UI thread; the continuation runs on the default
                // scheduler, so installUpdates has to marshal back to the dispatcher.
                downloadUpdates(updatesUrl);
            }).ContinueWith((task) =>
            {
                if (task.IsFaulted)
                {
                    telrara.Buses.LogBus.Logger.Error(task.Exception, "Ошибка загрузки обновления");
                }

                // null tells onDownloadFinished that the download failed, so it only hides the
                // indicator.
                onDownloadFinished(task.IsFaulted ? null : updatesUrl);
            }, System.Threading.Tasks.TaskScheduler.Default);

            // Шлем запрос на показ индикатора процесса загрузки обновлений
            telrara.Buses.MessageBus.sendQuery((int)telrara.Info.QueryCode.SET_LONG_OPERATION_START);
        }//showNeedUpdateMessage()

        /// <summary>
        /// Обрабатывает завершение загрузки обновлений.
        /// </summary>
        /// <param name="url">URL с которого загружались обновления.</param>
        void onDownloadFinished(string url)
        {
            // Шлем запрос на скрытие индикатора процесса загрузки обновлений
            telrara.Buses.MessageBus.sendQuery((int)telrara.Info.QueryCode.SET_LONG_OPERATION_END);

            if (string.IsNullOrWhiteSpace(url)) return;

            // Имя файла с обновлением - берем из временной папки и из URL 
            string fileName = System.IO.Path.GetTempPath() + System.IO.Path.GetFileName(url);

            installUpdates(fileName);
        }//onDownloadFinished()

        /// <summary>
        /// Скачивает обновления с заданного сервера.
        /// </summary>
        /// <param name="url">URL с которого нужно проивзести загрузку обновлений.</param>
        void downloadUpdates(string url)
        {
            // Имя файла с обновлением - берем из временной папки и из URL 
            string fileName = System.IO.Path.GetTempPath() + System.IO.Path.GetFileName(url);

            try
            {
                // Делаем запрос на новый файл
                System.Net.WebResponse response = System.Net.WebRequest.Create(url).GetResponse();
                System.IO.Stream responseStream = response.GetResponseStream();

                // ContentLength is -1 when the server does not send it; the percentage then stays
                // 0.
                long length = response.ContentLength;

                // Будем писать в этот файл
                using (System.IO.FileStream fileSream = new System.IO.FileStream(fileName, System.IO.FileMode.Create))
                {
                    // Счетчик записанного / прочитанного
                    int readedCount = 0;

                    // Счетчик длины данных
                    long dataLen = 0;

                    // Размер блока
                    const int blockSize = 1024;

                    // Буфер приема данных
                    byte[] buf = new byte[blockSize];

                    while ((readedCount = responseStream.Read(buf, 0, blockSize)) > 0)
                    {
                        // Записываем в файл
                        fileSream.Write(buf, 0, readedCount);

                        dataLen += readedCount;

                        int procentValue = 0;

                        if (length > 0)
                            procentValue = (int)(((float)dataLen / (float)length) * 100.0f);

                        // Обновляем прогресс
                        updateProgress("DownloadingUpdates", procentValue);
                    }//while
                }// using
            }
            catch (System.Exception)
            {
                // Rethrowing makes the task faulted, so the continuation logs the error and skips
                // installation.
                throw;
            }
        }//downloadUpdates()

        /// <summary>
        /// Запускает установку обновлений на основе заданного файла.
        /// </summary>
        /// <param name="fileName">Имя файла с обновлениями.</param>
        void installUpdates(string fileName)
        {
            System.Windows.Window mainWindow = telrara.Buses.ParameterBus.getParameter<System.Windows.Window>("MainWindow");
            if (mainWindow == null) return;

            // Если мы не в потоке диcпетчера, то гоним вызов в нутрь
            if (!mainWindow.Dispatcher.CheckAccess())
            {
                // Invoke is synchronous; the thread-pool continuation waits until installation has
                // been started.
                mainWindow.Dispatcher.Invoke(new System.Action<string>(installUpdates), fileName);
                return;
            }

            // Проверим, наличие файла
            if (!System.IO.File.Exists(fileName))
            {
                System.Windows.MessageBox.Show(string.Format(Properties.Resources.FileNotFoundError, fileName));
                return;
            }//if


            // Запускаем по file extensions
            telrara.Buses.ShellBus.OpenFile(fileName); 

            // Закрываем програму, если был скачан новый установщик 
            mainWindow.Close();
     
        }//installUpdates()

        /// <summary>
        /// Обновляет состояние прогресса.
        /// </summary>
        /// <param name="title">Заголовок задачи.</param>
        /// <param name="procent">Процент выполнения.</param>
        void updateProgress(string title, int procent)
        {
            // Формируем информацию о прогрессе
            telrara.Utils.IProgressInfo progressInfo = new telrara.Utils.CProgressInfo();

            // Title and message come from the same resource key; a missing key gives null for
            // both.
            progressInfo.Title = telrara.Properties.Resources.ResourceManager.GetString(title);
            progressInfo.Message = telrara.Properties.Resources.ResourceManager.GetString(title);

            progressInfo.Procent = procent;
            progressInfo.Timeout = 5;
            if (procent >= 100)
                progressInfo.Timeout = 0;

            // Запускаем оповещение о прогрессе
            telrara.Buses.MessageBus.sendMessage((int)telrara.Info.MessageCode.SHOW_PROGRESS, progressInfo);
        }//updateProgress()
    }
}
