/*
 * Builds the tool set at start-up. For each instrument created from the loaded modules, it assigns
 * the model, calls initialize() and keeps the instrument; when a main window is registered, it
 * also links the instrument's named controls and hot key. Afterwards, cursor changes and project
 * opening make every instrument re-evaluate its availability, and UPDATE_INSTRUMENTS calls
 * UpdateState() on each.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

using telrara.Buses;
using telrara.Info;
using telrara.Model;
using telrara.Modules;

namespace telrara.Instruments
{
    /// <summary>
    /// Контроллер инструментов: создаёт по одному экземпляру каждого инструмента модулей, связывает его
    /// с элементами главного окна по именам, регистрирует горячие клавиши и обновляет доступность при смене курсора.
    /// </summary>
    public class CInstrumentController
    {
        private readonly List<IInstrument> _instruments = new List<IInstrument>();

        public virtual void initialize()
        {
            IModel model = ParameterBus.getParameter<IModel>("Model", null);
            Window mainWindow = ParameterBus.getParameter<Window>("MainWindow", null);
            foreach (IInstrument instrument in CModuleLoader.createInstances<IInstrument>())
            {
                // The model is set before initialize(), so the instrument's own lookup is skipped.
                // initialize() must run before link() because it fills the control names and the
                // hot key.
                instrument.Model = model;
                instrument.initialize();
                _instruments.Add(instrument);
                if (mainWindow != null) link(instrument, mainWindow);
            }

            MessageBus.subscribeToMessage((int)MessageCode.CURSOR_CHANGED, _ => onCursorChanged());
            MessageBus.subscribeToMessage((int)MessageCode.UPDATE_INSTRUMENTS, _ => updateState());
            MessageBus.subscribeToMessage((int)MessageCode.PROJECT_OPEN_FINISHED, _ => onCursorChanged());
            // Sets the initial availability without waiting for the first cursor message.
            onCursorChanged();
        }

        public IReadOnlyList<IInstrument> GetInstruments()
        {
            return _instruments;
        }

        private static void link(IInstrument instrument, Window mainWindow)
        {
            foreach (string name in instrument.getComponentNames())
            {
                object control = mainWindow.FindName(name);
                // A name missing from the window is only logged; the instrument still works
                // through its other controls and its hot key.
                if (control != null) instrument.linkWithControl(control);
                else LogBus.Warn($"Элемент {name} инструмента {instrument.GetType().Name} не найден");
            }

            string hotKey = instrument.getHotKeyToolTip();
            if (string.IsNullOrWhiteSpace(hotKey)) return;
            try
            {
                // The hot-key text, e.g. Ctrl+Z, is parsed with the invariant culture. Text that
                // cannot become a key gesture throws and is logged below, which leaves the
                // instrument without a hot key.
                var gesture = (KeyGesture)new KeyGestureConverter().ConvertFromInvariantString(hotKey)!;
                mainWindow.InputBindings.Add(new KeyBinding(new CInstrumentCommand(instrument), gesture));
            }
            catch (Exception e)
            {
                LogBus.Error(e, $"Горячая клавиша {hotKey} инструмента {instrument.GetType().Name}");
            }
        }

        private void onCursorChanged()
        {
            foreach (IInstrument instrument in _instruments) instrument.onCursorChanged();
        }

        private void updateState()
        {
            foreach (IInstrument instrument in _instruments) instrument.UpdateState();
        }

        /// <summary>
        /// Команда горячей клавиши: выбирает инструмент, если он доступен.
        /// </summary>
        private sealed class CInstrumentCommand : ICommand
        {
            private readonly IInstrument _instrument;

            public CInstrumentCommand(IInstrument instrument)
            {
                _instrument = instrument;
            }

            /// <summary>
            /// The event is never raised, so the enabled state is read only when WPF queries
            /// CanExecute.
            /// </summary>
            public event EventHandler? CanExecuteChanged { add { } remove { } }

            public bool CanExecute(object? parameter) => _instrument.getEnabled();

            public void Execute(object? parameter) => _instrument.select();
        }
    }
}
