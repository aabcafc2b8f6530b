/*
 * About searches the module Window types for one named AboutDialog and shows the first match as a
 * modal dialog; if none exists, selecting it does nothing.
 */
using System;
using System.Linq;
using System.Windows;

using telrara.Modules;

namespace telrara.Instruments
{
    /// <summary>
    /// Инструмент меню «Справка»: окно «О программе» (окно AboutDialog модулей программы).
    /// </summary>
    public class AboutInstrument : CPushButtonInstrument
    {
        public override void initialize()
        {
            base.initialize();
            addComponentName("mnuAbout");
            setToolTip("О программе");
        }

        public override void select()
        {
            base.select();
            Type? dialogType = CModuleLoader.findTypes(typeof(Window)).FirstOrDefault(t => t.Name == "AboutDialog");
            // ShowDialog blocks until the dialog is closed.
            if (dialogType != null) ((Window)Activator.CreateInstance(dialogType)!).ShowDialog();
        }
    }
}
