/*
 * Builds the set of views at start-up and passes bus messages on to it. initialize asks
 * CModuleLoader for CView instances, keeps only the creatable ones and gives each the shared model
 * before calling its initialize. It then looks up each registered control name in the main window
 * and hands every found control to linkWithControl. After that, CURSOR_CHANGED reaches every
 * view's onCursorChanged, while UPDATE_ALL_VIEWS and PROJECT_OPEN_FINISHED reach every update.
 */
using System.Collections.Generic;
using System.Windows;

using telrara.Buses;
using telrara.Info;
using telrara.Model;
using telrara.Modules;

namespace telrara.Views
{
    /// <summary>
    /// Контроллер представлений: создаёт по одному экземпляру каждого представления модулей (isCreatable()),
    /// связывает его с элементами главного окна по именам, передаёт смену курсора и обновления.
    /// </summary>
    public class CViewController
    {
        private readonly List<CView> _views = new List<CView>();

        public void initialize()
        {
            IModel model = ParameterBus.getParameter<IModel>("Model", null);
            Window mainWindow = ParameterBus.getParameter<Window>("MainWindow", null);
            foreach (CView view in CModuleLoader.createInstances<CView>())
            {
                if (!view.isCreatable()) continue;
                // Setting Model before initialize stops the view from falling back to its own
                // ParameterBus lookup.
                view.Model = model;
                view.initialize();
                _views.Add(view);
                // Without a main window, views are still kept but are never linked to controls.
                if (mainWindow == null) continue;
                foreach (string name in view.getComponentNames())
                {
                    object control = mainWindow.FindName(name);
                    // A missing name only logs a warning, and the view goes on with the controls
                    // that were found.
                    if (control != null) view.linkWithControl(control);
                    else LogBus.Warn($"Элемент {name} представления {view.GetType().Name} не найден");
                }
            }

            MessageBus.subscribeToMessage((int)MessageCode.CURSOR_CHANGED, _ => onCursorChanged());
            MessageBus.subscribeToMessage((int)MessageCode.UPDATE_ALL_VIEWS, _ => update());
            MessageBus.subscribeToMessage((int)MessageCode.PROJECT_OPEN_FINISHED, _ => update());
        }

        public IReadOnlyList<CView> getViews()
        {
            return _views;
        }

        private void onCursorChanged()
        {
            foreach (CView view in _views) view.onCursorChanged();
        }

        private void update()
        {
            foreach (CView view in _views) view.update();
        }
    }
}
