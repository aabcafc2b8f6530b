/*
 * Starts the application around the main window. It registers the window and its dispatcher thread
 * with the buses, sets the dialog service, and builds the model and the query, view and instrument
 * controllers in that order. It then opens the project named on the command line or queues a new
 * one. It can also register a file extension for the current user.
 */
using telrara.Buses;
using telrara.Common;
using telrara.Executors;
using telrara.Helpers;
using telrara.Info;
using telrara.Instruments;
using telrara.Model;
using telrara.Properties;
using telrara.Views;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace telrara.Controllers
{
    public class CMainController
    {
        protected IModel _model;
        protected CInstrumentController _instrumentController;
        private CQueryController _queryController;
        private CViewController _viewController;
        protected List<string> _need_dlls = new List<string>();

        public CMainController(Window mainWindow)
        {
            initialize(mainWindow);
        }

        /// <summary>
        /// Runs from the base constructor, so overrides of this method, CreateModel and
        /// CreateInstrumentController see derived field initializers but not a derived constructor
        /// body.
        /// </summary>
        protected virtual void initialize(Window mainWindow)
        {
            string culture_name = "ru-RU";
            ConfigBus.getParameter("CultureName", culture_name);

            // инициализация ParameterBus и MessageBus
            ParameterBus.setParameter("MainWindow", mainWindow);
            MessageBus.setMainThreadContext(
                new DispatcherSynchronizationContext(mainWindow.Dispatcher),
                mainWindow.Dispatcher.Thread.ManagedThreadId);

            DialogBus.Service = new telrara.Controls.Dialogs.WpfDialogService();

            _model = CreateModel();
            ParameterBus.setParameter("Model", _model);

            List<string> not_found_files = new List<string>();
            // A missing DLL only shows a message; startup continues.
            if (!CheckExistDLLs(not_found_files))
            {
                MessageBox.Show("DLL not found! " + string.Join(", ", not_found_files));
            }

            _queryController = new CQueryController();
            _queryController.initialize();

            _viewController = new CViewController();
            _viewController.initialize();

            _instrumentController = CreateInstrumentController();
            _instrumentController.initialize();

            string[] cmds = Environment.GetCommandLineArgs();
            if (cmds.Length > 1)
            {
                // Element 0 is the executable path, so the first argument is at index 1. An
                // existing file is opened by a direct query and the method returns without
                // creating a new project.
                string query_data_filename = cmds[1];
                if (!string.IsNullOrWhiteSpace(query_data_filename) && File.Exists(query_data_filename))
                {
                    CQuery query_open = new CQuery((int)QueryCode.OPEN_PROJECT);
                    query_open.setParameter("FileName", query_data_filename);
                    MessageBus.sendQuery(query_open);
                    return;
                }
            }

            CQuery query = new CQuery((int)QueryCode.NEW_PROJECT);
            // With no file to open, a new project is requested as a queued QUERY message.
            MessageBus.sendMessageAsync((int)MessageCode.QUERY, query);
        }

        public virtual IModel CreateModel()
        {
            return new CTransactionModel();
        }

        private bool CheckExistDLLs(List<string> not_found_files)
        {
            not_found_files.Clear();
            // A required name counts as found when it occurs, case-insensitively, anywhere in the
            // path of any DLL below the application directory, subfolders included. An empty
            // _need_dlls always passes.
            string[] all_dll_files = Directory.GetFiles(AppPaths.BaseDirectory, "*.dll", SearchOption.AllDirectories);
            foreach (string file in _need_dlls)
            {
                if (string.IsNullOrEmpty(all_dll_files.FirstOrDefault(f => f.IndexOf(file, StringComparison.CurrentCultureIgnoreCase) >= 0)))
                {
                    not_found_files.Add(file);
                }
            }
            return not_found_files.Count == 0;
        }

        protected virtual CInstrumentController CreateInstrumentController()
        {
            return new CInstrumentController();
        }

        public static void associateExtension(string applicationExecutablePath, string extension)
        {
            // Uses the first icon in the executable as the document icon.
            associateExtension(applicationExecutablePath, extension, applicationExecutablePath + ",0");
        }

        public static void associateExtension(string applicationExecutablePath, string extension, string icon)
        {
            if (string.IsNullOrWhiteSpace(extension))
            {
                return;
            }
            try
            {
                // Writes under HKEY_CURRENT_USER\Software\Classes: ".ext" points to the program id
                // "ext_auto_file", which holds the icon and an Open command passing the file as a
                // quoted "%1". Any error is shown in a message box and not rethrown.
                var userClasses = Registry.CurrentUser.OpenSubKey(@"Software\Classes", true);

                userClasses.CreateSubKey("." + extension).SetValue(null, extension + "_auto_file");

                var extKey = userClasses.CreateSubKey(extension + "_auto_file");
                extKey.CreateSubKey("DefaultIcon").SetValue(null, icon);

                var shellKey = extKey.CreateSubKey("Shell");
                shellKey.SetValue(null, "Open");

                var openKey = shellKey.CreateSubKey("Open");
                openKey.CreateSubKey("Command").SetValue(null, "\"" + applicationExecutablePath + "\" \"%1\"");

                openKey.CreateSubKey(@"ddeexec\Topic").SetValue(null, "System");

            }
            catch (Exception ex)
            {
                MessageBox.Show(Resources.ErrorWritingToRegistry + ". " + ex.Message);
            }
        }

        public CInstrumentController getInstrumentController()
        {
            return _instrumentController;
        }

        public IModel getModel()
        {
            return _model;
        }
    }
}
