/*
 * Keeps the main window caption in step with the project: every UPDATE_WINDOW_TITLE message runs
 * update, which builds the text from ParameterBus values and assigns it on the window's dispatcher
 * thread.
 */
using System.Windows;

using telrara.Buses;
using telrara.Info;

namespace telrara.Views
{
    /// <summary>
    /// Заголовок главного окна: имя проекта (со звёздочкой, если он изменён) и название программы.
    /// </summary>
    public abstract class CFileNameView : CView
    {
        public override void initialize()
        {
            base.initialize();
            MessageBus.subscribeToMessage((int)MessageCode.UPDATE_WINDOW_TITLE, _ => update());
        }

        public static string getTitle()
        {
            string projectName = ParameterBus.getParameter<string>("ProjectName", string.Empty);
            string programName = ParameterBus.getParameter<string>("ProgramName", ParameterBus.getParameter<string>("ProgramShortName", string.Empty));
            if (ParameterBus.getParameter<bool>("IsModelChanged", false)) projectName += "*";
            // Example: project "Plan", changed, and program "Editor" give "Plan* - Editor"; with
            // no project name, only the program name is shown.
            return string.IsNullOrEmpty(projectName) ? programName : $"{projectName} - {programName}";
        }

        public override void update()
        {
            Window window = ParameterBus.getParameter<Window>("MainWindow", null);
            // Queued to the window's dispatcher so that a caller on another thread can still set
            // Title; with no MainWindow parameter nothing happens.
            window?.Dispatcher.BeginInvoke(new System.Action(() => window.Title = getTitle()));
        }
    }
}
