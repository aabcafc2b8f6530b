/*
 * Opens the substance database window, preselecting the substance tied to the current object. The
 * button cannot be turned off, because setEnabled forwards true whatever it receives.
 */
using telrara.Instruments;
using telrara.Objects;
using categories.BaseClasses;
using categories.Controls.Single.Dialogs;
using categories.Properties;

namespace categories.Instruments
{
    public class DBManagerInstrument : CPushButtonInstrument
    {
        public override void initialize()
        {
            base.initialize();
            addComponentName("mnuDBManager");
            addComponentName("btnDBManager");
            setToolTip("DB");
            setHotKeyToolTip("Ctrl+D");
            setCheckCursor(true);
        }

        public override void setEnabled(bool isEnabled)
        {
            //Замещение данного метода, чтобы кнопка всегда была активной
            base.setEnabled(true);
        }

        public override void select()
        {
            base.select();
            IObject obj = getCurrentObject();
            // An object carrying a substance passes that substance. Otherwise the object itself is
            // used if it is a substance. With neither, for example when nothing is selected, null
            // is passed.
            IBurnableSubstance beschemas = obj?.getObjectCast<IObjectWithSubstance>()?.Substance;
            if (beschemas == null)
                beschemas = obj?.getObjectCast<IBurnableSubstance>();
            DBManagerSingleWindow.Show_dialog(beschemas);
        }
    }
}
