/*
 * Binds a push-button instrument to the manual menu item with an F1 hint and, on selection, opens
 * a PDF from the Docs folder. The file is chosen by the configured culture name, and the generic
 * Categories.pdf is used when the localized file is missing. Any exception from opening the file
 * is shown in a message box.
 */
using telrara.Buses;
using telrara.Common;
using telrara.Instruments;
using System;
using System.IO;
using System.Windows;

namespace categories.Instruments
{
    public class ShowUserManualInstrument : CPushButtonInstrument
    {
        public override void initialize()
        {
            base.initialize();

            addComponentName("mnuUserManual");
            setHotKeyToolTip("F1");
        }

        public override void select()
        {
            base.select();

            string         cultureName      = telrara.Buses.ConfigBus.getParameter<string>("CultureName", "ru-RU");
            string         UserManualTempo  = AppPaths.FromBaseDirectory("Docs","Categories.pdf");

            // Contains is a case-sensitive substring test: "ru-RU" picks the Russian file, while
            // "RU" or "en-US" falls to the English one.
            if (cultureName.Contains("ru"))
            {
                UserManualTempo = AppPaths.FromBaseDirectory("Docs", "Categories_RU.pdf");
            }
            else
            {
                UserManualTempo = AppPaths.FromBaseDirectory("Docs", "Categories_EN.pdf");
            }

            if (!File.Exists(UserManualTempo))
            {
                UserManualTempo = AppPaths.FromBaseDirectory("Docs", "Categories.pdf");
            }

            try
            {
                ShellBus.OpenFile(UserManualTempo);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
    }
}
