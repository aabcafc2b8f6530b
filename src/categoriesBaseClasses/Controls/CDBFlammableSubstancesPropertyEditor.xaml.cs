/*
 * Provides a WPF editor for picking the burnable substance of the object behind a linked property.
 * SubstancesList reads the model's substance manager and keeps only the substance kind matched by
 * the object's type name. It sorts them by name and appends a separator and a "..." entry. Loading
 * the combo box selects the object's current substance. A new selection either writes the chosen
 * substance back to the object or, for "...", opens the substance database dialog. LinkedProperty
 * must be set before the bindings read the list, or the list is null.
 */
using telrara.Info;
using telrara.Buses;
using telrara.Controls;
using telrara.Controls.Dialogs;
using telrara.Controls.PropertyEditors;
using telrara.Objects;
using categories.BaseClasses;
using categories.Controls.Single.Dialogs;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace categories.Controls
{
    /// <summary>
    /// Логика взаимодействия для CDBFlammableSubstancesPropertyEditor.xaml
    /// </summary>
    public partial class CDBFlammableSubstancesPropertyEditor : UserControl, IPropertyEditor
    {
        IProperty _linkedProperty;

        public CDBFlammableSubstancesPropertyEditor()
        {
            InitializeComponent();
            // Bindings in the markup resolve against this control, so SubstancesList and the
            // IPropertyEditor members are read directly from it.
            DataContext = this;
        }

        public List<Control> SubstancesList
        {
            get
            {
                // Without a linked property, or when the linked object has no substance manager,
                // the combo box gets no items.
                if (_linkedProperty == null) return null;

                var apparate = _linkedProperty.LinkedObject as IObjectWithSubstance;
                var manager = apparate?.Model.getFirstObject<ISubstanceManager>();

                if (apparate == null || manager == null) return null;

                IEnumerable<ISubstance> substances;
                // The first match wins, so a type name containing both "Gas" and "Liquid" lists
                // gases. A name containing none of the four words throws.
                if (apparate.GetType().Name.Contains("Gas"))
                    substances = manager.getChildsCast<IGas>();
                else if (apparate.GetType().Name.Contains("Liquid"))
                    substances = manager.getChildsCast<ILiquid>();
                else if (apparate.GetType().Name.Contains("Dust"))
                    substances = manager.getChildsCast<IDust>();
                else if (apparate.GetType().Name.Contains("Solid"))
                    substances = manager.getChildsCast<ISolid>();
                else
                    throw new System.NotImplementedException();

                // Each item keeps its substance in Tag, which the selection handler reads back as
                // IBurnableSubstance.
                var comboboxItems = substances
                    .OrderBy(x => x.SubstanceName)
                    .Select(substance => new ComboBoxItem { Content = substance.SubstanceName, Tag = substance })
                    .ToList<Control>();

                // The separator and the "..." item carry no Tag, so choosing "..." reaches the
                // handler as a null substance.
                comboboxItems.Add(new Separator());
                comboboxItems.Add(new ComboBoxItem { Content = "..." });

                return comboboxItems;
            }
        }

        private IObjectWithSubstance Apparate
        {
            get { return _linkedProperty?.LinkedObject as IObjectWithSubstance; }
        }

        private void cbSubstances_Loaded(object sender, RoutedEventArgs e)
        {
            cbSubstances.SelectedValue = Apparate?.Substance;
        }

        private void cbSubstances_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A change that only clears the selection adds no items and is ignored.
            if (e.AddedItems.Count == 0) return;

            var selectedSubstance = (e.AddedItems[0] as ComboBoxItem)?.Tag as IBurnableSubstance;

            // Reselecting the substance the object already has changes nothing. If the object has
            // no substance and "..." is chosen, both sides are null and the handler also stops
            // here.
            if (selectedSubstance == Apparate.Substance)
                return;

            if (selectedSubstance == null)
            {
                //Выбрано ... (отобразить окно с базой веществ)
                OpenDB();
                // On the UI thread OpenDB runs synchronously, so by this point the dialog has
                // closed and Apparate.Substance already reflects the user's choice.
                var oldSubstance = e.RemovedItems.Count > 0 ? (e.RemovedItems[0] as ComboBoxItem)?.Tag : null;
                // The dialog left the substance unchanged, so the previous item is reselected and
                // the combo box does not stay on "...".
                if (Apparate.Substance == oldSubstance)
                {
                    cbSubstances.SelectedValue = oldSubstance;
                }
                else
                {
                    // The substance was replaced through the dialog. Broadcasting a property
                    // change and a full view refresh lets other views and the model pick up the
                    // new value.
                    MessageBus.sendMessage((int)MessageCode.OBJECT_PROPERTY_CHANGED, Apparate);
                    MessageBus.sendMessage((int)MessageCode.UPDATE_ALL_VIEWS, null);
                }
            }
            else
            {
                Apparate.Substance = selectedSubstance;
            }
        }

        #region IPropertyEditor

        public IProperty LinkedProperty
        {
            get { return _linkedProperty; }
            set { _linkedProperty = value; }
        }

        void OpenDB()
        {
            // Called from another thread, the dialog is queued on the UI thread and this call
            // returns at once, before any choice is made.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new System.Action(OpenDB));
                return;
            }
            try
            {
                if (Apparate == null)
                    return;

                // The dialog receives the object's type name and current substance name. The
                // substance is replaced only when it returns true.
                if (DBManagerSingleWindow.Show_dialog_for_select_substance(Apparate.GetType().Name, Apparate.Substance.SubstanceName, out var sbst))
                {
                    Apparate.Substance = sbst;
                }
            }
            catch (System.Exception ex)
            {
                // Any failure while working with the database is shown to the user with its stack
                // trace rather than propagated.
                ErrorMessageDialog.ShowErrorMessageWithStackTrace(ex, "Ошибка при работе с базой данных");
            }
        }

        public string PropertyName
        {
            get { return _linkedProperty == null ? string.Empty : _linkedProperty.DisplayName; }
        }

        public bool IsPropertyEnabled
        {
            get { return _linkedProperty != null && !_linkedProperty.IsReadOnly; }
        }

        public double WidthEditField
        {
            // -1 is returned when no property is linked.
            get { return _linkedProperty == null ? -1 : _linkedProperty.WidthEditField; }
        }
        #endregion
    }
}
