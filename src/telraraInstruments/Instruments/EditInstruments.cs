/*
 * Undo and Redo each bind to a menu item and a toolbar button by name, with a tooltip and shortcut
 * text. On select, each sends a bare UNDO or REDO query on the bus after the base select.
 */
using telrara.Buses;
using telrara.Info;

namespace telrara.Instruments
{
    /// <summary>
    /// Инструменты меню «Правка»: отменить и повторить действие.
    /// </summary>
    public class UndoInstrument : CPushButtonInstrument
    {
        public override void initialize()
        {
            base.initialize();
            addComponentName("mnuUndo");
            addComponentName("btnUndo");
            setToolTip("Отменить");
            setHotKeyToolTip("Ctrl+Z");
        }

        public override void select()
        {
            // base.select runs first, so whatever the base class does on selection happens before
            // the query is sent.
            base.select();
            MessageBus.sendQuery((int)QueryCode.UNDO);
        }
    }

    public class RedoInstrument : CPushButtonInstrument
    {
        public override void initialize()
        {
            base.initialize();
            addComponentName("mnuRedo");
            addComponentName("btnRedo");
            setToolTip("Повторить");
            setHotKeyToolTip("Ctrl+Y");
        }

        public override void select()
        {
            base.select();
            MessageBus.sendQuery((int)QueryCode.REDO);
        }
    }
}
