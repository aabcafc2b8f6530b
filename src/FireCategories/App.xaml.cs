/*
 * Startup loads the user config, places the bundled substance database, applies the configured
 * culture, publishes program parameters on the parameter bus, and registers the chart renderer and
 * the project file extension. On exit the config is saved back to the same path and temporary
 * files are deleted. ShowStartTips is called once the main window has rendered. It shows at most
 * one tip window and then may queue an update check. The what's-new check compares the config
 * against ProgramVersionString, so SetProgramParameters must have run first.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Markup;

using telrara.Buses;
using telrara.Common;
using telrara.Controllers;
using telrara.Executors;
using telrara.Info;
using telrara.Model;
using telrara.Objects;

using categories.BaseClasses;
using categories.Charts;
using categories.Controls.Dialogs;

namespace FireCategories
{
    /// <summary>
    /// Приложение «Категории»: настройки пользователя, язык, параметры программы, временные файлы.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The value has no leading dot. It is published as the ProjectFileExtension parameter and
        /// associated with the running executable at startup.
        /// </summary>
        public const string ProjectFileExtension = "categories";

        /// <summary>
        /// OnStartup reads this file and OnExit writes it, so settings changed during the session
        /// are kept.
        /// </summary>
        private static string ConfigFileName => AppPaths.FromUserData("config.xml");

        protected override void OnStartup(StartupEventArgs e)
        {
            // The config is loaded first because the culture name is read from it a few steps
            // later.
            ConfigBus.loadConfig(ConfigFileName);
            // Встроенная база веществ - туда, где её открывает менеджер БД (копируется, если файлы различаются).
            CCommonFunctions.CheckFileAndReplaceIfDifferent(CCommonFunctions.getFullFileNameFromExeApp("data/db/Categories.db"),
                CCommonFunctions.getFullFileNameFromCommonApp("db/Categories.db"));

            // With no CultureName in the config, ru-RU is used.
            CultureInfo culture = CultureInfo.GetCultureInfo(ConfigBus.getParameter("CultureName", "ru-RU"));
            // The defaults cover threads created later. The current thread already exists, so it
            // is set separately on the next line.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = culture;
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = culture;
            // WPF elements take their Language from this metadata rather than from the thread
            // culture, so bindings format numbers and dates for the chosen culture only after this
            // override.
            FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement), new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(culture.IetfLanguageTag)));

            SetProgramParameters();
            ChartBus.Renderer = new CategoriesChartRenderer();
            CMainController.associateExtension(Environment.ProcessPath, ProjectFileExtension);

            base.OnStartup(e);
        }

        /// <summary>
        /// Параметры программы, которые читают исполнители и окна (версии - по версии сборки).
        /// </summary>
        public static void SetProgramParameters()
        {
            Version version = typeof(App).Assembly.GetName().Version ?? new Version(1, 0, 0);
            ParameterBus.setParameter("ProgramShortName", "FireCategories");
            ParameterBus.setParameter("ProgramName", "Категории");
            ParameterBus.setParameter("ProgramVersion", version.Major);
            ParameterBus.setParameter("ProgramSubversion", version.Minor);
            ParameterBus.setParameter("ProgramBuild", version.Build);
            // The minor part is padded to two digits. For example, assembly version 2.5 gives
            // ProgramVersion 2, ProgramSubversion 5 and ProgramVersionString "2.05".
            ParameterBus.setParameter("ProgramVersionString", $"{version.Major}.{version.Minor:00}");
            ParameterBus.setParameter("MinProgramVersionString", "1.00");
            ParameterBus.setParameter("MaxProgramVersionString", "0.00");
            ParameterBus.setParameter("ProjectFileExtension", ProjectFileExtension);
            // Без лицензии (демо-версия) сохранение проекта ограничено.
            ParameterBus.setParameter("IsSaveProjectAllowed", Enigma_IDE64.EP_CheckupIsEnigmaOk() && Enigma_IDE64.EP_RegKeyDaysLeft() > 0);
        }

        /// <summary>
        /// После показа главного окна: что нового, уроки, проверка обновлений (адреса - из настроек).
        /// </summary>
        public static void ShowStartTips()
        {
            // The chain shows one tip per start. What's-new comes first while its hidden version
            // differs from the current one, then the lessons tip if enabled, then the add-room tip
            // if enabled.
            if (ConfigBus.getParameter<string>("WhatsNewHiddenVersion", "") != ParameterBus.getParameter<string>("ProgramVersionString", ""))
                new WhatsNewWindow().Show();
            else if (ConfigBus.getParameter("ShowLessonsVideosTip", true))
                new LessonsVideosTip().Show();
            else if (ConfigBus.getParameter("ShowAddRoomFromDescriptionTip", true))
            {
                // This is null when there is no model, no cursor or no object under the cursor.
                IObject current = ParameterBus.getParameter<IModel>("Model", null)?.Cursor?.Object;
                // The tip receives the current object as a block only when that object is an
                // enabled building. Otherwise it receives null.
                new AddRoomFromDescriptionTip(current?.getObjectCast<IBuilding>() is IBuilding { IsEnabled: true } ? current.getObjectCast<IBlock>() : null).Show();
            }

            // The update check does not depend on which tip was shown. An empty or whitespace
            // version URL skips it.
            string versionUrl = ConfigBus.getParameter("UpdatesVersionUrl", string.Empty);
            if (ConfigBus.getParameter("IsCheckUpdatesEnabled", true) && !string.IsNullOrWhiteSpace(versionUrl))
            {
                // The handler of the query receives both the version URL and the download URL, and
                // the query is sent through sendMessageAsync.
                var query = new CQuery((int)QueryCode.CHECK_UPDATES, "url", versionUrl);
                query.setParameter("UpdatesUrl", ConfigBus.getParameter("UpdatesUrl", string.Empty));
                MessageBus.sendMessageAsync((int)MessageCode.QUERY, query);
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            ConfigBus.saveConfig(ConfigFileName);
            TempFilesBus.DeleteTempFiles();
            base.OnExit(e);
        }
    }
}
