/*
 * Opens a modal search dialog over the model, owned by the main window taken from ParameterBus,
 * with cursor checking off. The filter limits results to buildings, rooms, placements, loadings,
 * pipelines, evaporation surfaces, outdoor installations, substances, composite loadings and their
 * containers.
 */
using telrara.Info;
using telrara.Buses;
using telrara.Controls.Dialogs;
using telrara.Instruments;
using telrara.Objects;
using categories.BaseClasses;
using System;
using System.Windows;
using System.Windows.Controls;

namespace zennoren.Instruments
{
    public class FindObjectsInstrument : CPushButtonInstrument
    {
        public override void initialize()
        {
            base.initialize();
            addComponentName("btnFindObjects");
            addComponentName("mnuFindObjects");
            setToolTip("Find");
            setHotKeyToolTip("Ctrl+F");
            setCheckCursor(false);
        }

        public override void select()
        {
            base.select();

            ShowFindObjectsDialog();
        }

        protected void ShowFindObjectsDialog()
        {
            // ShowDialog blocks until the dialog closes; picking a result sends a
            // SET_CURRENT_OBJECT query with that object.
            new FindObjectsDialog(_model)
            {
                Owner = ParameterBus.getParameter<Window>("MainWindow"),
                Filter = obj => obj is IBuilding || obj is IRoom || obj is IPlacement || obj is ILoading || obj is IPipeline || obj is IEvaporationSurface || obj is IOutdoorInstallation || obj is ISubstance || obj is ICompositeLoading || obj is ICompositeLoadingContainer,
                SelectObjectAction = obj => MessageBus.sendQuery((int)QueryCode.SET_CURRENT_OBJECT, "Object", obj)
            }.ShowDialog();
        }
    }
}
