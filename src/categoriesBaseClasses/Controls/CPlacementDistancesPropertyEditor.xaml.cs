/*
 * Edits a list of distances between pairs of placements, stored as (id, id, distance) tuples in a
 * CListTupleProperty. The tooltip and the button handler both resolve each id to a placement child
 * of the linked object and drop pairs that no longer resolve. They put the earlier placement of
 * each pair first. The tooltip shows one line per distance. The button opens
 * PlacementDistancesDialog and, on confirmation, writes the edited pairs back as ids.
 */
using telrara.Common;
using telrara.Controls.PropertyEditors;
using telrara.Objects;
using categories.BaseClasses;
using categories.BaseClasses.Properties;
using categories.Controls.Dialogs;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace categories.Controls
{
    /// <summary>
    /// Логика взаимодействия для CPlacementDistancesPropertyEditor.xaml
    /// </summary>
    public partial class CPlacementDistancesPropertyEditor : UserControl, IPropertyEditor
    {
        CListTupleProperty _listTupleProperty;

        public CPlacementDistancesPropertyEditor()
        {
            InitializeComponent();

            DataContext = this;
        }

        public IProperty LinkedProperty
        {
            get => _listTupleProperty;
            // Any property that is not a CListTupleProperty is stored as null, so the editor then
            // acts as unlinked.
            set => _listTupleProperty = value as CListTupleProperty;
        }

        public string PropertyName
        {
            get => LinkedProperty != null ? LinkedProperty.DisplayName : string.Empty;
        }



        public string PropertyToolTip
        {
            get
            {
                if (_listTupleProperty == null)
                    return string.Empty;

                // Placement order here is the order GetAllChildsCast returns, which decides which
                // placement of a pair comes first.
                var placements = _listTupleProperty.LinkedObject.GetAllChildsCast<IPlacement>();
                var list = new List<System.Tuple<IPlacement, IPlacement, double>>();
                foreach (var dist in _listTupleProperty.getValue())
                {
                    var p1 = placements.Find(x => x.getId() == dist.Item1);
                    var p2 = placements.Find(x => x.getId() == dist.Item2);
                    // A distance whose id matches no current placement, for example a deleted one,
                    // is left out.
                    if (p1 == null || p2 == null)
                        continue;
                    IPlacement s1 = p1, s2 = p2;
                    //упорядочиваем 
                    if (placements.IndexOf(p1) > placements.IndexOf(p2))
                    {
                        s1 = p2;
                        s2 = p1;
                    }
                    list.Add(System.Tuple.Create(s1, s2, dist.Item3));
                }
                //сортируем дистанции в алфавитном порядке
                list.Sort((x, y) => new AlphanumericStringComparer().Compare(x.Item1.Name, y.Item1.Name));
                // With no resolved distances the tooltip is null, unlike the empty string returned
                // when nothing is linked.
                if (list.Count == 0)
                    return null;
                // A distance of 5 between placements A and B gives the line "A - B — 5 м".
                var strings = list.Select(x => $"{x.Item1.Name} - {x.Item2.Name} — {x.Item3} м");
                return string.Join(System.Environment.NewLine, strings);
            }
        }

        public bool IsPropertyEnabled
        {
            get => LinkedProperty != null && !LinkedProperty.IsReadOnly;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (_listTupleProperty == null)
                return;

            //человекопонятная дистанция
            var placements = _listTupleProperty.LinkedObject.GetAllChildsCast<IPlacement>();
            // Sorting by name first means each pair handed to the dialog lists the name that sorts
            // earlier as its first placement.
            placements.Sort((x, y) => new AlphanumericStringComparer().Compare(x.Name, y.Name));
            var dists = new List<System.Tuple<IPlacement, IPlacement, double>>();
            foreach (var dist in _listTupleProperty.getValue())
            {
                var p1 = placements.Find(x => x.getId() == dist.Item1);
                var p2 = placements.Find(x => x.getId() == dist.Item2);
                if (p1 == null || p2 == null)
                    continue;
                IPlacement s1 = p1, s2 = p2;
                //упорядочиваем 
                if (placements.IndexOf(p1) > placements.IndexOf(p2))
                {
                    s1 = p2;
                    s2 = p1;
                }
                dists.Add(System.Tuple.Create(s1, s2, dist.Item3));
            }

            var dialog = new PlacementDistancesDialog(placements, dists);
            // A null dialog result counts as cancellation, and nothing is written.
            if (dialog.ShowDialog().GetValueOrDefault())
            {
                // The whole stored list is replaced by the dialog's pairs, converted back from
                // placements to their ids.
                _listTupleProperty.setValue(dialog.Distances.Select(x => new System.Tuple<string, string, double>(x.Item1.getId(), x.Item2.getId(), x.Item3)).ToList());
            }
        }
    }
}
