/*
 * Menu and toolbar commands for project files. New and Open first send CHECK_MODEL_CHANGES_SAVED
 * and go on only when no handler set IsOperationCancelled. Save and Save As send their query at
 * once, and Exit closes the main window taken from ParameterBus. Each command registers its
 * control names and tooltip in initialize and acts in select after calling the base select.
 */
using System.Windows;

using telrara.Buses;
using telrara.Executors;
using telrara.Info;

namespace telrara.Instruments
{
    /// <summary>
    /// Инструменты меню «Файл»: создать, открыть, сохранить, сохранить как, выход.
    /// </summary>
    public abstract class CProjectInstrument : CPushButtonInstrument
    {
        /// <summary>
        /// Спрашивает о сохранении изменений текущего проекта; false, если пользователь отменил операцию.
        /// </summary>
        protected static bool checkModelChangesSaved()
        {
            // A CQuery object is built so that the handler's answer can be read from the same
            // object once sendQuery returns.
            var query = new CQuery((int)QueryCode.CHECK_MODEL_CHANGES_SAVED);
            MessageBus.sendQuery(query);
            // With no handler or no answer, the default false lets the operation go ahead.
            return !query.getParameter("IsOperationCancelled", false);
        }
    }

    public class NewProjectInstrument : CProjectInstrument
    {
        public override void initialize()
        {
            base.initialize();
            addComponentName("mnuNewProject");
            addComponentName("btnNewProject");
            setToolTip("Создать проект");
            setHotKeyToolTip("Ctrl+N");
        }

        public override void select()
        {
            base.select();
            // Example: if the user cancels the save prompt, IsOperationCancelled becomes true and
            // no NEW_PROJECT query is sent.
            if (checkModelChangesSaved()) MessageBus.sendQuery((int)QueryCode.NEW_PROJECT);
        }
    }

    public class OpenProjectInstrument : CProjectInstrument
    {
        public override void initialize()
        {
            base.initialize();
            addComponentName("mnuOpenProject");
            addComponentName("btnOpenProject");
            setToolTip("Открыть проект");
            setHotKeyToolTip("Ctrl+O");
        }

        public override void select()
        {
            base.select();
            if (checkModelChangesSaved()) MessageBus.sendQuery((int)QueryCode.OPEN_PROJECT);
        }
    }

    public class SaveProjectInstrument : CProjectInstrument
    {
        public override void initialize()
        {
            base.initialize();
            addComponentName("mnuSaveProject");
            addComponentName("btnSaveProject");
            setToolTip("Сохранить проект");
            setHotKeyToolTip("Ctrl+S");
        }

        public override void select()
        {
            base.select();
            // Saving goes ahead without the unsaved-changes prompt, since it does not discard the
            // model.
            MessageBus.sendQuery((int)QueryCode.SAVE_PROJECT);
        }
    }

    public class SaveAsProjectInstrument : CProjectInstrument
    {
        public override void initialize()
        {
            base.initialize();
            // Only the menu item is bound; no toolbar button name is registered.
            addComponentName("mnuSaveAsProject");
            setToolTip("Сохранить проект как");
            setHotKeyToolTip("Ctrl+Shift+S");
        }

        public override void select()
        {
            base.select();
            MessageBus.sendQuery((int)QueryCode.SAVE_AS_PROJECT);
        }
    }

    public class ExitInstrument : CProjectInstrument
    {
        public override void initialize()
        {
            base.initialize();
            addComponentName("mnuExit");
            setToolTip("Выход");
        }

        public override void select()
        {
            base.select();
            // With no MainWindow parameter, selecting Exit does nothing.
            ParameterBus.getParameter<Window>("MainWindow", null)?.Close();
        }
    }
}
