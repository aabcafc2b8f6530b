/*
 * The main window applies the configured UI scale, creates the main controller, and reapplies the
 * scale and auto-save whenever SETTINGS_SAVED arrives. Start tips appear after the content
 * renders. Closing sends CHECK_MODEL_CHANGES_SAVED, and its answer can cancel the close, let it go
 * ahead, or defer it until PROJECT_SAVE_FINISHED reports that a background save ended; the window
 * then closes itself.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

using telrara.Buses;
using telrara.Executors;
using telrara.Info;

using categories;
using categories.Info;

namespace FireCategories
{
    /// <summary>
    /// Главное окно программы: после создания элементов запускает главный контроллер,
    /// при закрытии предлагает сохранить изменения проекта.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// This is set only when a deferred save has finished, so the second Close skips the save
        /// check.
        /// </summary>
        private bool _isCloseConfirmed;

        public MainWindow()
        {
            InitializeComponent();
            applyUIScale();
            Controller = new CCategoriesMainController(this);
            // The handler goes through the Dispatcher, so scale and auto-save are updated on the
            // window's thread whichever thread sends the message.
            MessageBus.subscribeToMessage((int)CategoriesMessageCode.SETTINGS_SAVED, _ => Dispatcher.BeginInvoke(new System.Action(() =>
            {
                applyUIScale();
                Controller.UpdateAutoSave();
            })));
            Closing += onClosing;
            ContentRendered += (s, e) => App.ShowStartTips();
        }

        public CCategoriesMainController Controller { get; }

        /// <summary>
        /// Масштаб интерфейса из настроек: главное окно и окна, которые берут ресурс UIScale.
        /// </summary>
        private void applyUIScale()
        {
            // The scale is stored as an application resource for other windows and applied as a
            // layout transform, so the root panel is measured and arranged at the scaled size.
            double scale = ConfigBus.UIScale;
            Application.Current.Resources["UIScale"] = scale;
            rootPanel.LayoutTransform = new ScaleTransform(scale, scale);
        }

        private void onClosing(object sender, CancelEventArgs e)
        {
            if (_isCloseConfirmed) return;
            // Query handlers fill in the answer. IsOperationCancelled keeps the window open, and
            // WaitSaveFinished defers the close. If neither is set, the window closes now.
            var query = new CQuery((int)QueryCode.CHECK_MODEL_CHANGES_SAVED);
            MessageBus.sendQuery(query);
            if (query.getParameter("IsOperationCancelled", false))
            {
                e.Cancel = true;
                return;
            }
            if (!query.getParameter("WaitSaveFinished", false)) return;

            // Сохранение идёт в фоне: окно закрывается после его завершения
            e.Cancel = true;
            // A new subscription is added on each deferred attempt. The flag is set before Close,
            // so onClosing lets that close through.
            MessageBus.subscribeToMessage((int)MessageCode.PROJECT_SAVE_FINISHED, _ => Dispatcher.BeginInvoke(new System.Action(() =>
            {
                _isCloseConfirmed = true;
                Close();
            })));
        }
    }
}
