/*
 * Shows pairwise distances between placements as an editable upper-triangular grid and collects
 * the user's edits. The constructor turns the distance tuples into an n×n nullable matrix, indexed
 * by each placement's position in the list. It then builds a DataTable with one name column,
 * columns for placements 1..n-1 and rows for placements 0..n-2. Cells on or below the diagonal are
 * grayed after loading and blocked from editing. An edit above the diagonal updates the Distances
 * list, the matrix and the DataRow together, using the grid's column display index and row index
 * directly as matrix indices.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using telrara.Buses;
using telrara.Helpers;
using telrara.Objects;
using categories.BaseClasses;

namespace categories.Controls.Dialogs
{
    public partial class PlacementDistancesDialog : Window
    {
        /// <summary>
        /// Placements in the order given; position k is the matrix index k and also the placement
        /// behind grid row k and grid column k.
        /// </summary>
        private readonly List<IPlacement> _sortedPlacements;
        /// <summary>
        /// Maps placement id to its position; ToDictionary throws if two placements share an id.
        /// </summary>
        private readonly Dictionary<string, int> _placementIndex;
        /// <summary>
        /// Cell [i, j] holds the distance from placement i to placement j, or null when none was
        /// given.
        /// </summary>
        private readonly double?[,] _matrix;
        private List<string> _columnNames;
        /// <summary>
        /// Same name as _columnNames[0], so the name column takes slot 0, which never gets a
        /// distance column.
        /// </summary>
        private const string FirstColumnName = "c0";
        public PlacementDistancesDialog(List<IPlacement> placements, List<Tuple<IPlacement, IPlacement, double>> distances)
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;

            // The caller's list itself is kept, so edits made in the grid change that list as they
            // happen.
            Distances = distances;

            double scale = ConfigBus.UIScale;

            Resources["UIScale"] = scale;
            Height *= scale;
            Width  *= scale;

            _sortedPlacements = placements;
            _placementIndex = _sortedPlacements.Select((p, i) => new { p, i })
                .ToDictionary(x => x.p.getId(), x => x.i);

            int n = _sortedPlacements.Count;
            _matrix = new double?[n, n];

            foreach (var tuple in distances)
            {
                var p1 = tuple.Item1;
                var p2 = tuple.Item2;
                // A distance whose placement id is not in the list throws KeyNotFoundException;
                // when the same pair appears twice, the later tuple wins.
                int i = _placementIndex[p1.getId()];
                int j = _placementIndex[p2.getId()];
                _matrix[i, j] = tuple.Item3;
            }

            _columnNames = new List<string>(n);
            for (int i = 0; i < n; i++)
                _columnNames.Add("c" + i.ToString(CultureInfo.InvariantCulture));

            // The last placement gets no row and the first gets no data column, since all their
            // cells would lie on or below the diagonal. For n = 4 the grid has rows for placements
            // 0–2 and columns c1–c3; n of 0 or 1 yields no rows.
            int rowCount = Math.Max(0, n - 1);

            var dt = new DataTable();
            dt.Columns.Add(FirstColumnName, typeof(string));
            for (int col = 1; col < n; col++)
                dt.Columns.Add(_columnNames[col], typeof(double));

            for (int row = 0; row < rowCount; row++)
            {
                DataRow dr = dt.NewRow();
                dr[FirstColumnName] = _sortedPlacements[row].Name;
                for (int col = 1; col < n; col++)
                {
                    // Missing distances become DBNull, so the double-typed cell shows empty.
                    if (_matrix[row, col].HasValue)
                        dr[_columnNames[col]] = _matrix[row, col]!.Value;
                    else
                        dr[_columnNames[col]] = DBNull.Value;
                }
                dt.Rows.Add(dr);
            }

            dgDistances.AutoGenerateColumns = false;
            dgDistances.Columns.Clear();

            var firstCol = new DataGridTextColumn
            {
                Header = "Участок",
                Binding = new System.Windows.Data.Binding(FirstColumnName),
                IsReadOnly = true
            };
            dgDistances.Columns.Add(firstCol);

            for (int col = 1; col < n; col++)
            {
                var column = new DataGridTextColumn
                {
                    Header = _sortedPlacements[col].Name,
                    Binding = new System.Windows.Data.Binding(_columnNames[col])
                };
                dgDistances.Columns.Add(column);
            }

            dgDistances.ItemsSource = dt.DefaultView;
            // Deferred through the dispatcher so that row containers exist before coloring starts.
            dgDistances.Loaded += (s, e) => Dispatcher.BeginInvoke(new Action(UpdateCellColors));
        }

        /// <summary>
        /// Grays each generated cell whose row index i is at least its column index j, that is, the
        /// diagonal and the lower triangle. With n = 4, row 0 has no gray cells, row 1 grays c1,
        /// and row 2 grays c1 and c2.
        /// </summary>
        private void UpdateCellColors()
        {
            int n = _sortedPlacements.Count;
            int rowCount = Math.Max(0, n - 1);

            for (int i = 0; i < rowCount; i++)
            {
                var row = dgDistances.ItemContainerGenerator.ContainerFromIndex(i) as DataGridRow;
                // Rows whose containers are not generated, for example under virtualization,
                // return null and stay uncolored.
                if (row == null) continue;

                for (int j = 1; j < n; j++)
                {
                    if (i >= j)
                    {
                        var cellContent = dgDistances.Columns[j].GetCellContent(row);
                        if (cellContent != null)
                        {
                            var cell = (DataGridCell)cellContent.Parent;
                            cell.Background = Brushes.LightGray;
                        }
                    }
                }
            }
        }

        public List<Tuple<IPlacement, IPlacement, double>> Distances { get;private set; }
        private void DgDistances_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            // Display index 0 is the name column, which is read-only.
            int colIndex = e.Column.DisplayIndex;

            if (colIndex < 1)
                return;

            int rowIndex = dgDistances.Items.IndexOf(e.Row.Item);

            // Same rule as the gray cells: with n = 4, row 2 may edit only c3.
            if (rowIndex >= colIndex)
                e.Cancel = true;
        }

        private void DgDistances_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            int colIndex = e.Column.DisplayIndex;
            if (colIndex < 1)
                return;

            int rowIndex = dgDistances.Items.IndexOf(e.Row.Item);

            // Ignores edits that ended in a blocked cell.
            if (rowIndex >= colIndex)
                return;

            // Text that does not parse as a number in the current culture leaves Distances and the
            // matrix unchanged.
            if (e.EditingElement is TextBox tb
                && double.TryParse(tb.Text, NumberStyles.Any, CultureInfo.CurrentCulture, out double value))
            {
                var rowPlacement = _sortedPlacements[rowIndex];
                var colPlacement = _sortedPlacements[colIndex];

                // Matches by reference and only in (row, column) order, so a tuple stored as
                // (column, row) is not replaced.
                var existing = Distances.FirstOrDefault(d => d.Item1 == rowPlacement && d.Item2 == colPlacement);
                if (existing != null)
                {
                    Distances.Remove(existing);
                    _matrix[rowIndex, colIndex] = null;
                }

                // The new tuple goes to the end of the list, and the DataRow is then set to the
                // parsed number so the grid shows exactly what was stored.
                Distances.Add(Tuple.Create(rowPlacement, colPlacement, value));
                _matrix[rowIndex, colIndex] = value;

                ((DataRowView)e.Row.Item).Row[_columnNames[colIndex]] = value;
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            // ShowDialog returns true to the caller only through this handler; Cancel closes
            // without a result.
            DialogResult = true;
            Close();
        }
    }
}
