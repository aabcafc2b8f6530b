/*
 * A WPF dialog for browsing burnable-substance records held in two DBManager stores: a built-in
 * database and a user database, plus a "Wiki" table read from the built-in store. Each entry point
 * builds the window, sets DBPath and then DBUserPath, which open both managers, and calls
 * LoadAllData to fill three in-memory lists; OnFlterChanged then rebuilds the list box from those
 * lists according to the type, subtype and source combos. Selecting a row fills the property grid.
 * Create, copy, edit and delete act only on the user database: each writes there first, then
 * updates the cached user list and rebuilds the view. The window either stays open as a browser
 * (Show_dialog) or returns a chosen substance object built from the grid
 * (Show_dialog_for_select_substance).
 */
#nullable enable

using telrara.Buses;
using telrara.Common;
using telrara.Controls.Dialogs;
using telrara.Executors;
using telrara.Model;
using telrara.Objects;
using categories.BaseClasses;
using categories.Controls.Dialogs;
using Categories.DB_SQLITE.DBCols;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace categories.Controls.Single.Dialogs
{
    public partial class DBManagerSingleWindow : Window
    {
        #region Fields

        /// <summary>
        /// Static, so a single brush instance is shared by every window of this type.
        /// </summary>
        public static readonly Brush Background_brush_user = new SolidColorBrush(Colors.LightGreen);
        public static readonly Brush Background_brush_wiki = new SolidColorBrush(Colors.LightYellow);

        /// <summary>
        /// Backing fields for DBPath and DBUserPath; the setters are the only place that opens the
        /// managers.
        /// </summary>
        private string? _dbpath;
        private string? _db_user_path;

        /// <summary>
        /// In-memory caches filled by LoadAllData. OnFlterChanged filters these lists instead of
        /// querying again, so Create, Copy and Delete must keep _allUserItems in step with the user
        /// database by hand.
        /// </summary>
        private readonly List<DBName> _allConstItems = new();
        private readonly List<DBName> _allUserItems = new();
        private readonly List<DBName> _allWikiItems = new();

        /// <summary>
        /// Left null until the DBPath and DBUserPath setters first run; LoadAllData and
        /// OnFlterChanged test for null to skip work before then.
        /// </summary>
        private DBManager _db_manager = null!;
        private DBManager _db_user_manager = null!;

        #endregion

        #region Init 

        public DBManagerSingleWindow()
        {
            // Selection changes fired while the combos are initialised below reach OnFlterChanged,
            // which does nothing yet because _db_manager is still null.
            InitializeComponent();

            // The main window is made the owner so that CenterOwner has a window to centre on.
            Owner = Application.Current.MainWindow;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            webBrowser.RequestHandler = new DBBrowserRequestHandler();

            // Index 0 means the first type, "no specific subtype" (GetTableNameByTypeAndSubtype
            // returns null for it) and "all sources" for the database filter.
            cbFindType.SelectedIndex = 0;
            cbVaporSubtype.SelectedIndex = 0;
            cbSolidSubtype.SelectedIndex = 0;
            cbFilterByDb.SelectedIndex = 0;

            // Binding to the window itself lets markup reach public members such as
            // CurrentSubstance and CurrentTable.
            DataContext = this;
        }

        #endregion

        #region Properties 

        /// <summary>
        /// The first set creates the built-in manager. Later sets close the current connection and
        /// reopen it on the new path. The cached lists are not reloaded here; LoadAllData must run
        /// afterwards.
        /// </summary>
        public string? DBPath
        {
            get => _dbpath;
            set
            {
                _dbpath = value;
                if (_db_manager == null)
                {
                    _db_manager = new DBManager
                    {
                        IsUserDB = false
                    };
                }

                // Close runs before Path changes so that the connection to the earlier file is
                // released before the manager moves to the new one.
                _db_manager.close();

                _db_manager.Path = _dbpath;

                var err = _db_manager.open();
            }
        }

        /// <summary>
        /// Same lifecycle as DBPath, but IsUserDB = true makes Load_table build DBName_user rows
        /// from this manager.
        /// </summary>
        public string? DBUserPath
        {
            get => _db_user_path;
            set
            {
                _db_user_path = value;
                if (_db_user_manager == null)
                {
                    _db_user_manager = new DBManager
                    {
                        IsUserDB = true
                    };
                }

                _db_user_manager.close();

                _db_user_manager.Path = _db_user_path;
                var err = _db_user_manager.open();
            }
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// A new user record needs a concrete table, so a subtype must be chosen. Every column of
        /// that table except ID is filled with an empty value, and Name gets a name not yet used in
        /// the user table. The record is inserted, its ID is read back and prepended to the values,
        /// and a cached DBName_user is built from them. The list is then rebuilt and the new row is
        /// selected.
        /// </summary>
        private void Create_Button_Click(object sender, RoutedEventArgs e)
        {
            var table_name = CurrentTable;
            if (string.IsNullOrEmpty(table_name))
            {
                MessageBox.Show("Выберите подтип вещества", "Создать новую запись", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            _db_user_manager.CurrentTable = table_name;
            var names = _db_user_manager.getSubstanceNamesInCurrentTable();
            var newName = telrara.Properties.Resources.NewRecord;
            // If the default new-record name is already taken, GetNewNameWithCounter derives one
            // that is not in names, so names stay unique within the table.
            if (names.Contains(newName))
                newName = newName.GetNewNameWithCounter(names);

            // Column order comes from DBSubstancesCols.db_cols filtered by this table. The value
            // list built below follows the same order, with ID placed at index 0 by the Insert
            // further down.
            var allFields = DBSubstancesCols.db_cols
                .Where(x => x.isContain(table_name))
                .Select(x => x.Name)
                .Where(x => x != "ID");

            var copyPropertiesKeyValues = allFields
                .Select(x => x.Equals("Name") ? new KeyValuePair<string, string>(x, newName) : new KeyValuePair<string, string>(x, ""))
                .ToList();

            _db_user_manager.add(copyPropertiesKeyValues);

            var newItemData = copyPropertiesKeyValues.Select(x => x.Value).ToList();
            // The ID is read back right after the insert so that it refers to the row just added.
            // It is a string, so it is compared directly with GetByName("ID") below.
            var newItemID = _db_user_manager.getLastID();
            newItemData.Insert(0, newItemID);

            _allUserItems.Add(new DBName_user(table_name, newItemData));

            // Filter indices, as OnFlterChanged reads them: 0 is all sources, 1 built-in only, 2
            // user only and 3 wiki only. When 1 or 3 would hide the new user row, the filter is
            // reset to 0. The handler is detached so the reset does not trigger a second rebuild
            // before UpdateNames runs.
            if (cbFilterByDb.SelectedIndex is not 0 and not 2)
            {
                cbFilterByDb.SelectionChanged -= CbFilterByDb_SelectionChanged;
                cbFilterByDb.SelectedIndex = 0;
                cbFilterByDb.SelectionChanged += CbFilterByDb_SelectionChanged;
            }

            UpdateNames();

            // The new row is found by table and ID rather than by name, because a built-in row may
            // carry the same name.
            foreach (DBName item in list_box.Items)
            {
                if (item is DBName_user && item.TableName == table_name)
                {
                    if (item.GetByName("ID") == newItemID)
                    {
                        list_box.ScrollIntoView(item);
                        list_box.SelectedItem = item;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Maps the type combo and subtype combo to one table name. Gases and liquids share
        /// cbVaporSubtype. For example, type 1 with subtype 2 gives "CMixtureLiquid". Subtype 0
        /// falls through to a null result, meaning "all tables of this type". Any type index other
        /// than 0–2, including -1, throws.
        /// </summary>
        private string GetTableNameByTypeAndSubtype()
        {
            switch (cbFindType.SelectedIndex)
            {
                case 0: //"Газы"
                    if (cbVaporSubtype.SelectedIndex == 1) return "CSingleGas";
                    if (cbVaporSubtype.SelectedIndex == 2) return "CMixtureGas";
                    break;
                case 1: //"Жидкости"
                    if (cbVaporSubtype.SelectedIndex == 1) return "CSingleLiquid";
                    if (cbVaporSubtype.SelectedIndex == 2) return "CMixtureLiquid";
                    break;
                case 2: // "Твердые"
                    if (cbSolidSubtype.SelectedIndex == 1) return "CDust";
                    if (cbSolidSubtype.SelectedIndex == 2) return "CSolid";
                    break;
                default:
                    throw new NotImplementedException();
            }
            return null!;
        }

        /// <summary>
        /// With no concrete subtype, returns both tables of the chosen type (for example CSingleGas
        /// and CMixtureGas); otherwise returns the single current table. OnFlterChanged uses this
        /// list to pick built-in and user rows.
        /// </summary>
        private List<string> GetTablesNamesByTypeAndSubtype()
        {
            var res = new List<string>();
            var currentTable = CurrentTable;
            if (string.IsNullOrEmpty(currentTable))
            {
                switch (cbFindType.SelectedIndex)
                {
                    case 0: //"Газы"
                        res.Add("CSingleGas");
                        res.Add("CMixtureGas");
                        break;
                    case 1: //"Жидкости"
                        res.Add("CSingleLiquid");
                        res.Add("CMixtureLiquid");
                        break;
                    case 2: // "Твердые"
                        res.Add("CDust");
                        res.Add("CSolid");
                        break;
                    default:
                        throw new NotImplementedException();
                }
            }
            else
            {
                res.Add(currentTable);
            }
            return res;
        }

        /// <summary>
        /// Reads a column of the selected list row and returns an empty string when nothing is
        /// selected.
        /// </summary>
        private string GetCurrentValueByName(string name)
        {
            var res = string.Empty;

            if (list_box.SelectedItem is DBName dBName)
            {
                res = dBName.GetByName(name);
            }
            return res;
        }

        /// <summary>
        /// Copies the selected row, built-in or user, into the user table of the same name. All
        /// columns except ID are kept and Name becomes "&lt;name&gt; - &lt;copy suffix&gt;", made
        /// unique if already present. The cached copy gets the ID the user database assigned, and
        /// it is then selected just as in Create.
        /// </summary>
        private void Copy_Button_Click(object sender, RoutedEventArgs e)
        {
            if (list_box.SelectedItem is DBName dBName && !string.IsNullOrEmpty(dBName.TableName))
            {
                var tableName = dBName.TableName;
                _db_user_manager.CurrentTable = tableName;
                var names = _db_user_manager.getSubstanceNamesInCurrentTable();
                var copyName = $"{dBName.Name} - {telrara.Properties.Resources.CopyName}";
                if (names.Contains(copyName))
                    copyName = copyName.GetNewNameWithCounter(names);

                var kvps = dBName.GetKeyValuePair();

                // заполняем параметры. Вставляем туда имя, если оно есть
                var copyPropertiesKeyValues = kvps
                    .Where(kvp => kvp.Key != "ID")
                    .Select(kvp => kvp.Key.Equals("Name") ? new KeyValuePair<string, string>(kvp.Key, copyName) : kvp)
                    .ToList();
                _db_user_manager.add(copyPropertiesKeyValues);

                var res_id = _db_user_manager.getLastID();
                _allUserItems.Add(dBName.GetCopyUser(res_id, copyName));


                if (cbFilterByDb.SelectedIndex is not 0 and not 2)
                {
                    cbFilterByDb.SelectionChanged -= CbFilterByDb_SelectionChanged;
                    cbFilterByDb.SelectedIndex = 0;
                    cbFilterByDb.SelectionChanged += CbFilterByDb_SelectionChanged;
                }

                UpdateNames();

                foreach (DBName item in list_box.Items)
                {
                    if (item is DBName_user && item.TableName == tableName)
                    {
                        if (item.GetByName("ID") == res_id)
                        {
                            list_box.ScrollIntoView(item);
                            list_box.SelectedItem = item;
                            break;
                        }
                    }
                }
            }
        }

        private void Delete_Button_Click(object sender, RoutedEventArgs e)
        {
            DeleteCurrentRecordFromDBUser();
        }

        private void DeleteCurrentRecordFromDBUser()
        {
            if (list_box.SelectedItem is not DBName_user dBName_user)
                return;

            var messageText = telrara.Properties.Resources.DeletingObjectQuery + " " + dBName_user.Name + "?";

            var res = MessageBox.Show(messageText.ToString(), telrara.Properties.Resources.DB, MessageBoxButton.YesNo, MessageBoxImage.Question);

            if (res != MessageBoxResult.Yes)
                return;

            // The old position is kept so that a neighbouring row can be selected after the
            // rebuild.
            var index = list_box.SelectedIndex;
            _db_user_manager.CurrentTable = dBName_user.TableName;
            // GetCurrentValueByName still reads the row being deleted here, because the list is
            // rebuilt only afterwards.
            _db_user_manager.deleteByID(GetCurrentValueByName("ID"));
            var isRemoved = _allUserItems.Remove(dBName_user);

            UpdateNames();
            // Keeps the selection at the same position, stepping back one row when the last row
            // was removed. For example, deleting index 4 of 5 leaves Count 4, so index becomes 3.
            // Deleting the only row gives index -1, which skips the scroll and clears the
            // selection.
            if (list_box.Items.Count <= index)
                index--;

            if (index >= 0)
                list_box.ScrollIntoView(list_box.Items[index]);
            list_box.SelectedIndex = index;
        }

        /// <summary>
        /// Saves the grid to the selected user record: the values are validated, the display-only
        /// Type and Subtype rows are dropped, the result is written by ID and the cached object is
        /// updated. The list is then rebuilt, because the name and therefore the sort position may
        /// have changed.
        /// </summary>
        private void Apply_Button_Click(object sender, RoutedEventArgs e)
        {
            if (list_box.SelectedItem is not DBName_user dBName_user)
                return;

            if (!IsInputedValuesCorrect(dBName_user))
                return;

            var properiesKVs = GetSelected().Where(x => x.Key != "Type" && x.Key != "Subtype").ToList();
            var id = dBName_user.GetByName("ID");

            _db_user_manager.CurrentTable = dBName_user.TableName;
            _db_user_manager.updateByID(id, properiesKVs);
            dBName_user.Update(properiesKVs);

            OnFlterChanged();
            // Set after the rebuild because the rebuild's own reselection may already have changed
            // the selection and overwritten CurrentSubstance; restoring the edited name reselects
            // the saved record.
            CurrentSubstance = dBName_user.Name;
            SelectCurrentSubstance();
        }

        /// <summary>
        /// Checks the grid values against the model class named after the table,
        /// categories.Objects.&lt;TableName&gt;, loaded from the objects library. Blank values are
        /// skipped. For each double column the value must parse as a number, which shows an error
        /// if it fails, and must pass the matching CDoubleProperty.checkValue. The first failure
        /// returns false. If loading, creating or checking throws, the values are accepted.
        /// </summary>
        private bool IsInputedValuesCorrect(DBName_user dBName_user)
        {
            var objectClassName = "categories.Objects." + dBName_user.TableName;
            try
            {
                // Получаем доступ к библиотеке категорий, получаем оттуда конструктор этого класса и создаем одного наследника от ISubstance, чтобы проверить соответствие введенных данных требованиям модели
                var path = AppPaths.FromBaseDirectory("Libs", "Objects", "categoriesObjects.dll");
                var assembly = Assembly.LoadFile(path);
                var type = assembly.GetType(objectClassName);
                var instance = (IBurnableSubstance)Activator.CreateInstance(type!)!;
                instance!.initialize();
                instance.SubstanceName = dBName_user.Name;

                foreach (DBProperty db_prop in properties.Items)
                {
                    if (string.IsNullOrWhiteSpace(db_prop.Value)) // у нас значения NULL или пользователь ввел пробелы. В таком случае это должны проверять и узнавать NULL
                    {
                        continue;
                    }

                    // Columns not found in db_cols, or not DBColDouble, are not checked at all.
                    var modelProp = Categories.DB_SQLITE.DBCols.DBSubstancesCols.db_cols.Find(x => x.Name == db_prop.Key);

                    if (modelProp is DBColDouble)
                    {
                        if (!db_prop.Value.TryStrToDouble(out double res_num))
                        {
                            MessageBox.Show(telrara.Properties.Resources.ValueMustBeNumberError + Environment.NewLine + instance.SubstanceName + ". " + db_prop.LocalizedKey + ".",
                                telrara.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                            return false;
                        }

                        if (instance.getProperty(modelProp?.PropertyName!) is CDoubleProperty dDoubleProp)
                        {
                            if (!dDoubleProp.checkValue(res_num))
                            {
                                // A range failure returns false without any message from this
                                // method.
                                return false;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // здесь проверить не получилось - не страшно
            }

            return true;
        }

        /// <summary>
        /// Handler for a button inside a property row, whose DataContext is that DBProperty. The
        /// calculation object is requested over MessageBus by class name. On OK with a non-NaN
        /// result, only the row's Value changes; it reaches the database when Apply is pressed.
        /// </summary>
        private void BtnCalculateCombustionHeat_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not Button btn || btn.DataContext is not DBProperty dp)
                return;

            var cquery = new CQuery(1, "ClassName", "CLowerHeatingValueCalculation");
            MessageBus.sendQuery(cquery);
            var calculation = cquery.getParameter<CAdditionalCalculation>("Object");

            if (calculation == null)
                return;

            var window = new CAdditionalCalculationDialog(calculation);

            if ((bool)window.ShowDialog()! && !double.IsNaN(calculation.Result))
            {
                // Formatting uses the calculation's own result format, so the text matches what
                // the dialog displayed.
                dp.Value = calculation.Result.ToString(calculation.ResultProperty.Format);
            }
        }

        private void UpdateNames()
        {
            OnFlterChanged();
        }

        /// <summary>
        /// Types 0 and 1 (gas, liquid) show the shared subtype panel; type 2 shows the solid
        /// subtype panel instead.
        /// </summary>
        private void CbFindType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            panelFilterSubType.Visibility = cbFindType.SelectedIndex > 1 ? Visibility.Collapsed : Visibility.Visible;
            panelSolidSubtype.Visibility = cbFindType.SelectedIndex < 2 ? Visibility.Collapsed : Visibility.Visible;
            OnFlterChanged();
        }

        private void CbSubtype_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            OnFlterChanged();
        }

        private void CbFilterByDb_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            OnFlterChanged();
        }

        private void CbIsGroupingByDb_Checked(object sender, RoutedEventArgs e)
        {
            OnFlterChanged();
        }


        /// <summary>
        /// Rebuilds the list from the caches. Built-in and user rows are chosen by table through
        /// CurrentTables; wiki rows are chosen by their Type column. For solids, wiki subtype 1
        /// keeps only CDust entries, 2 keeps only CSolid entries and 0 keeps both. Gas and liquid
        /// wiki rows ignore the subtype combo. Returns before the built-in manager exists.
        /// </summary>
        private void OnFlterChanged()
        {
            if (_db_manager == null)
                return;

            var constValues = new List<DBName>();
            var UserValues = new List<DBName>();

            var tablesToShow = CurrentTables;
            if (cbFilterByDb.SelectedIndex == 0 || cbFilterByDb.SelectedIndex == 1)
                constValues.AddRange(_allConstItems.Where(item => tablesToShow.Contains(item.TableName)));
            if (cbFilterByDb.SelectedIndex == 0 || cbFilterByDb.SelectedIndex == 2)
                UserValues.AddRange(_allUserItems.Where(item => tablesToShow.Contains(item.TableName)));

            var wikiValues = new List<DBName>();
            if (cbFilterByDb.SelectedIndex == 0 || cbFilterByDb.SelectedIndex == 3)
            {
                switch (cbFindType.SelectedIndex)
                {
                    case 0: // Газ
                        wikiValues.AddRange(_allWikiItems.Where(item => item.GetByName("Type") == "CGas"));
                        break;
                    case 1: // Жидкость
                        wikiValues.AddRange(_allWikiItems.Where(item => item.GetByName("Type") == "CLiquid"));
                        break;
                    case 2: // Твердое
                        if (cbSolidSubtype.SelectedIndex != 2)
                            wikiValues.AddRange(_allWikiItems.Where(item => item.GetByName("Type") == "CDust"));
                        if (cbSolidSubtype.SelectedIndex != 1)
                            wikiValues.AddRange(_allWikiItems.Where(item => item.GetByName("Type") == "CSolid"));
                        break;
                    default:
                        break;
                }
            }

            // Clearing the source would fire a selection change with no added item and blank
            // CurrentSubstance. Detaching the handler keeps the name, so ApplyFilter can reselect
            // it.
            list_box.SelectionChanged -= List_box_SelectionChanged;
            var itemsSource = (DBNamesItemsSource)list_box.ItemsSource;
            itemsSource.Clear();
            IEnumerable<DBName> res;
            // Grouped: built-in rows by name, then user rows by name, then wiki rows in load
            // order. Ungrouped: all three merged and sorted by name, so equal names from different
            // sources end up next to each other.
            if (cbIsGroupingByDb.IsChecked!.Value)
            {
                // Для группировки по БД надо из БД в БД идти (чтобы пользовательские имена и константные не перемешивались). Также внутри групп по имени сортировать
                var ConstValuesOrdered = constValues.OrderBy(x => x.Name);
                var UserValuesOrdered = UserValues.OrderBy(x => x.Name);
                var wikiValuesOrdered = wikiValues;
                res = ConstValuesOrdered.Concat(UserValuesOrdered).Concat(wikiValuesOrdered);
            }
            else
            {
                // Не группируем. По имени сортируем
                res = constValues.Concat(UserValues).Concat(wikiValues).OrderBy(x => x.Name);
            }
            foreach (var item in res)
                itemsSource.Add(item);
            itemsSource.SaveItems();
            list_box.SelectionChanged += List_box_SelectionChanged;

            // Runs after the handler is reattached, so the reselection inside ApplyFilter also
            // refills the property grid.
            ApplyFilter(tbFind.Text);
        }

        /// <summary>
        /// Reads every row of one table. The column names are registered on DBName for this table
        /// before rows are built from them, and the manager's IsUserDB flag decides whether rows
        /// become DBName_user or plain DBName.
        /// </summary>
        private List<DBName> Load_table(DBManager db_manager, string table_name)
        {
            db_manager.CurrentTable = table_name;

            db_manager.getAllData(out var colsNames, out var rowsData);

            Func<List<string>, DBName> createDBNameObject;
            if (db_manager.IsUserDB)
                createDBNameObject = (List<string> row) => new DBName_user(table_name, row);
            else
                createDBNameObject = (List<string> row) => new DBName(table_name, row);

            DBName.AddColsNames(table_name, colsNames);

            List<DBName> ls = new();
            foreach (var row in rowsData)
            {
                ls.Add(createDBNameObject(row));
            }

            return ls;
        }

        /// <summary>
        /// Wiki rows come only from the built-in database; when the table is absent, the result is
        /// an empty list.
        /// </summary>
        private List<DBName> Load_table_wiki()
        {
            var ls = new List<DBName>();
            if (_db_manager.IsTableExist("Wiki"))
            {
                _db_manager.CurrentTable = "Wiki";
                _db_manager.getAllData(out var colsNames, out var rowsData);

                DBName.AddColsNames("Wiki", colsNames);

                foreach (var row in rowsData)
                {
                    ls.Add(new DBName_wiki("Wiki", row));
                }
            }

            return ls;
        }

        /// <summary>
        /// Full reload: the static column registry and all three caches are cleared, then the six
        /// tables are read from both databases and the wiki table from the built-in one. The
        /// progress total is six table steps plus one for wiki. Both managers must be set first,
        /// otherwise nothing happens.
        /// </summary>
        private void LoadAllData()
        {
            if (_db_manager == null || _db_user_manager == null)
                return;

            DBName.ClearColsNames();

            _allConstItems.Clear();
            _allUserItems.Clear();
            _allWikiItems.Clear();

            var all_tables = new string[] { "CSingleGas", "CMixtureGas", "CSingleLiquid", "CMixtureLiquid", "CDust", "CSolid" };
            CategoriesProgressDialog.StartProgress(telrara.Properties.Resources.DB, categories.Properties.Resources.LoadingDB, all_tables.Length + 1, false, false, null, () =>
            {
                foreach (var tableName in all_tables)
                {
                    _allConstItems.AddRange(Load_table(_db_manager, tableName));
                    _allUserItems.AddRange(Load_table(_db_user_manager, tableName));
                    CategoriesProgressDialog.IncProgress(1);
                }
                _allWikiItems.AddRange(Load_table_wiki());
                CategoriesProgressDialog.IncProgress(1);

                CategoriesProgressDialog.CloseDialog();
            });
        }

        /// <summary>
        /// The text filter is applied by the items source, and the current substance is then
        /// reselected within what remains visible.
        /// </summary>
        private void ApplyFilter(string filterName)
        {
            var itemsSource = (DBNamesItemsSource)list_box.ItemsSource;
            itemsSource.ApplyFilter(filterName);

            SelectCurrentSubstance();
        }

        /// <summary>
        /// Only a single added item counts as a selection; a deselection clears CurrentSubstance
        /// and leaves the grid empty. Wiki rows show just their name. Other rows list every column
        /// except ID and AboutSubstance, and inserted after Description are read-only Type and
        /// Subtype rows derived from the table name. Built-in rows pass true where user rows pass
        /// false. The buttons are then enabled according to the kind of row.
        /// </summary>
        private void List_box_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DBName? name = null;
            if (e.AddedItems.Count == 1)
                name = (DBName)e.AddedItems[0]!;
            CurrentSubstance = name == null ? string.Empty : name.Name;

            var itemsSource = (DBPropertyItemsSource)properties.ItemsSource;
            itemsSource.Clear();
            // Both navigations are queued through BeginInvoke at the same priority, so a later
            // navigation to the about file runs after this blank page.
            webBrowser.Dispatcher.BeginInvoke(new Action(() => webBrowser.Address = "about:blank"));

            if (name != null)
            {
                if (name is DBName_wiki dBName_curated)
                {
                    itemsSource.Add(new DBProperty("Name", dBName_curated.Name, true, false));
                }
                else
                {
                    var isBuiltIn = name is not DBName_user;
                    var type = GetTypeByTableName(name.TableName);
                    var substeType = GetSubtypeByTableName(name.TableName);

                    foreach (var kvp in name.GetKeyValuePair())
                    {
                        if (kvp.Key == "ID" || kvp.Key == "AboutSubstance")
                        {
                        }
                        else if (kvp.Key == "Description")
                        {
                            itemsSource.Add(new DBProperty(kvp.Key, kvp.Value, isBuiltIn, true));
                            if (!string.IsNullOrEmpty(type))
                                itemsSource.Add(new DBProperty("Type", type, true, false));
                            if (!string.IsNullOrEmpty(substeType))
                                itemsSource.Add(new DBProperty("Subtype", substeType, true, false));
                        }
                        else
                        {
                            itemsSource.Add(new DBProperty(kvp.Key, kvp.Value, isBuiltIn, false)
                            {
                                IsCalculable = kvp.Key == "LowerHeatingValue_MJ_per_kg" && !isBuiltIn
                            });
                        }
                    }
                }

                var aboutStr = name.GetByName("AboutSubstance");

                if (!string.IsNullOrWhiteSpace(aboutStr))
                {
                    // The file name is derived from the hash of the name, so the same name reuses
                    // one temp file within a run. Each text line becomes one div; for example
                    // "a\nb" is written as "<div>a</div><div>b</div>".
                    var aboutFileName = TempFilesBus.GetTempFileName($"{name.Name.GetHashCode()}.html");
                    var lines = aboutStr.Split('\n');
                    File.WriteAllText(aboutFileName, string.Concat(lines.Select(x => "<div>" + x + "</div>")));
                    webBrowser.Dispatcher.BeginInvoke(new Action(() => webBrowser.Address = aboutFileName));
                }
            }

            // Selecting is allowed for built-in and user rows; copying is disabled only for wiki
            // rows.
            Select.IsEnabled = name is not null and not DBName_wiki;
            buttonCopy.IsEnabled = name is not DBName_wiki;

            if (name is DBName_user)
            {
                btnDelete.IsEnabled = true;
                btnApply.Visibility = Visibility.Visible;
            }
            else
            {
                btnDelete.IsEnabled = false;
                btnApply.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Substring checks in this order: "CSingleGas" and "CMixtureGas" give Gas, "CDust" gives
        /// Dust and "CSolid" gives Solid. An unmatched name gives an empty string, and no Type row
        /// is added.
        /// </summary>
        private string GetTypeByTableName(string tableName)
        {
            string type = string.Empty;
            if (tableName.Contains("Gas"))
                type = telrara.Properties.Resources.Gas;
            else if (tableName.Contains("Liquid"))
                type = telrara.Properties.Resources.Liquid;
            else if (tableName.Contains("Dust"))
                type = telrara.Properties.Resources.Dust;
            else if (tableName.Contains("Solid"))
                type = telrara.Properties.Resources.Solid;

            return type;
        }

        /// <summary>
        /// CDust and CSolid match neither check, so solids get no Subtype row.
        /// </summary>
        private string GetSubtypeByTableName(string tableName)
        {
            string subtype = string.Empty;
            if (tableName.Contains("Single"))
                subtype = telrara.Properties.Resources.IndividualSubstance;
            else if (tableName.Contains("Mixture"))
                subtype = telrara.Properties.Resources.MixAndIndividualOtherAtoms;

            return subtype;
        }

        private void Close_Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Select_Button_Click(object sender, RoutedEventArgs e)
        {
            // On a window opened with ShowDialog this makes ShowDialog return true, which
            // Show_dialog_for_select_substance tests.
            DialogResult = true;
            Close();
        }

        #endregion

        #region UI Properies

        /// <summary>
        /// Both are recomputed from the combos on every read. CurrentTable is null when no concrete
        /// subtype is chosen.
        /// </summary>
        public string CurrentTable { get => GetTableNameByTypeAndSubtype(); }
        public List<string> CurrentTables { get => GetTablesNamesByTypeAndSubtype(); }

        private void UserControl_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter accepts only when the Select button is shown, as it is in selection mode.
                if (Select.Visibility == Visibility.Visible)
                {
                    DialogResult = true;
                    Close();
                }
            }
            else if (e.Key == Key.Delete)
            {
                // Handled so that the Delete key is not processed further after the delete prompt.
                DeleteCurrentRecordFromDBUser();
                e.Handled = true;
            }
        }

        /// <summary>
        /// The substance name the list tries to keep selected across rebuilds. It is written by the
        /// selection handler, by Apply and by the entry points.
        /// </summary>
        public string CurrentSubstance { get; set; }

        /// <summary>
        /// Метод для интегратора для того, чтобы выбрать вещество, указанное в атрибутах объекта
        /// </summary>
        public void SelectCurrentSubstance()
        {
            // A linear scan for the first row whose Name matches. With an empty name, or no match,
            // the first row is chosen: with 3 rows and no match, index reaches 3 == Count and is
            // reset to 0. A name present in both databases selects whichever comes first in the
            // current order.
            if (list_box.Items.Count == 0)
                return;
            var index = 0;
            if (!string.IsNullOrEmpty(CurrentSubstance))
            {
                foreach (DBName name in list_box.Items)
                {
                    if (name.GetByName("Name") == CurrentSubstance)
                    {
                        break;
                    }
                    ++index;
                }
            }
            if (index == list_box.Items.Count)
                index = 0;

            list_box.ScrollIntoView(list_box.Items[index]);
            list_box.SelectedIndex = index;
        }

        #endregion

        #region Methods

        private void TbFind_TextChanged(object sender, TextChangedEventArgs e)
        {
            ApplyFilter(tbFind.Text);
        }

        /// <summary>
        /// Этот метод выдает пары заголовков и значений для выбранного вещества. В такте Расчет временных параметров вызывается, чтобы запихнуть значения в результирующий объект
        /// </summary>
        public List<KeyValuePair<string, string>> GetSelected()
        {
            var itemsSource = (DBPropertyItemsSource)properties.ItemsSource;
            var kvps = itemsSource.Select(x => new KeyValuePair<string, string>(x.Key, x.Value)).ToList();
            return kvps;
        }

        private void List_box_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-click accepts only in selection mode and only for selectable rows, the same
            // rule the Select button follows.
            if (Select.Visibility == Visibility.Visible && Select.IsEnabled)
            {
                DialogResult = true;
                Close();
            }
        }

        private string GetSelectedTableName()
        {
            return list_box.SelectedItem is DBName selectedDbName
                ? selectedDbName.TableName
                : string.Empty;
        }

        /// <summary>
        /// Looks in the current model's first substance manager for a child of the selected table's
        /// class whose SubstanceName equals the selected name exactly. A match that is not an
        /// IBurnableSubstance counts as not found.
        /// </summary>
        public bool IsSelectedSubstanceExistsInModel(out IBurnableSubstance? substanceInModel)
        {
            substanceInModel = null;
            var model = ParameterBus.getParameter<IModel>("Model");

            if (model != null)
            {
                var substancesManager = model.getFirstObject<ISubstanceManager>();

                if (substancesManager != null)
                {
                    var selectedSubstanceName = GetCurrentValueByName("Name");
                    var tableName = GetSelectedTableName();

                    var allSubstances = substancesManager.getAllChildsByClassNames([tableName], false).Cast<ISubstance>();
                    substanceInModel = allSubstances.FirstOrDefault(x => x.SubstanceName.Equals(selectedSubstanceName)) as IBurnableSubstance;
                }
            }

            return substanceInModel != null;
        }

        /// <summary>
        /// Показывает диалог работы с БД веществ.
        /// </summary>
        /// <param name="substance">вещество, по типу которого настраивается фильтр и которое выделяется в списке</param>
        /// <returns>Возвращает false, если при работе с БД произошла ошибка</returns>
        public static bool Show_dialog(IBurnableSubstance? substance)
        {
            try
            {

                var window = new DBManagerSingleWindow();

                var dbFile = AppPaths.FromUserData("db", "Categories.db");
                var userDbFile = AppPaths.FromUserData("db", "CategoriesUser.db");

                // Both paths are set before LoadAllData, which returns early while either manager
                // is missing.
                window.DBPath = dbFile;
                window.DBUserPath = userDbFile;

                window.LoadAllData();

                if (substance != null)
                {
                    var classType = substance.GetType().Name;

                    // Dust and Solid both map to type 2; the solid subtype combo is left at "all",
                    // so both solid tables are listed.
                    if (classType.Contains("Gas"))
                    {
                        window.cbFindType.SelectedIndex = 0;
                        window.panelSolidSubtype.Visibility = Visibility.Collapsed;
                    }
                    else if (classType.Contains("Liquid"))
                    {
                        window.cbFindType.SelectedIndex = 1;
                        window.panelSolidSubtype.Visibility = Visibility.Collapsed;
                    }
                    else if (classType.Contains("Dust"))
                    {
                        window.cbFindType.SelectedIndex = 2;
                        window.panelFilterSubType.Visibility = Visibility.Collapsed;
                    }
                    else if (classType.Contains("Solid"))
                    {
                        window.cbFindType.SelectedIndex = 2;
                        window.panelFilterSubType.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        throw new NotImplementedException();
                    }

                    window.OnFlterChanged();
                    window.CurrentSubstance = substance.SubstanceName;
                    window.SelectCurrentSubstance();
                }
                else
                {
                    window.OnFlterChanged();
                }
                window.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorMessageDialog.ShowErrorMessageWithStackTrace(ex, "Ошибка при работе с базой данных");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Метод показывает диалог, позволяя выбрать или одно вещество из БД (константной или пользовательской), или создать свое (тогда подставляется вещество, если этот диалог вызывается в контексте микрокласса, у которого уже указано вещество)
        /// </summary>
        /// <param name="objectWithSubstance_typeName">вещество в микроклассе, которое отображается в этом диалоге</param>
        public static bool Show_dialog_for_select_substance(string objectWithSubstance_typeName, string substance_name, out IBurnableSubstance? substance_result)
        {
            substance_result = null;
            try
            {
                var window = new DBManagerSingleWindow();

                var dbFile = AppPaths.FromUserData("db", "Categories.db");
                var userDbFile = AppPaths.FromUserData("db", "CategoriesUser.db");

                window.DBPath = dbFile;
                window.DBUserPath = userDbFile;

                window.LoadAllData();

                if (objectWithSubstance_typeName.Contains("Gas"))
                {
                    window.cbFindType.SelectedIndex = 0;
                    window.cbFindType.IsEnabled = false;
                    window.panelSolidSubtype.Visibility = Visibility.Collapsed;
                }
                else if (objectWithSubstance_typeName.Contains("Liquid"))
                {
                    window.cbFindType.SelectedIndex = 1;
                    window.cbFindType.IsEnabled = false;
                    window.panelSolidSubtype.Visibility = Visibility.Collapsed;
                }
                else if (objectWithSubstance_typeName.Contains("Dust"))
                {
                    window.cbFindType.SelectedIndex = 2;
                    window.cbFindType.IsEnabled = false;
                    window.panelFilterSubType.Visibility = Visibility.Collapsed;
                    window.cbSolidSubtype.SelectedIndex = 1;
                    window.cbSolidSubtype.IsEnabled = false;
                }
                else if (objectWithSubstance_typeName.Contains("Solid"))
                {
                    window.cbFindType.SelectedIndex = 2;
                    window.cbFindType.IsEnabled = false;
                    window.panelFilterSubType.Visibility = Visibility.Collapsed;
                    // Solid leaves the subtype at "all" and editable, so either solid table can be
                    // chosen.
                    window.cbSolidSubtype.SelectedIndex = 0;
                }
                else
                {
                    throw new NotImplementedException();
                }

                // Makes Enter, double-click and the Select button able to close the dialog with a
                // true result.
                window.Select.Visibility = Visibility.Visible;

                window.OnFlterChanged();
                window.CurrentSubstance = substance_name;
                window.SelectCurrentSubstance();

                if (window.ShowDialog() == true)
                {
                    if(window.IsSelectedSubstanceExistsInModel(out var foundSubstance))
                    {
                        substance_result = foundSubstance;
                        return true;
                    }
                    else
                    {
                        var kvps = window.GetSelected();
                        var selectedTableName = window.GetSelectedTableName();
                        // The table name doubles as the class name, so the object created here has
                        // the same class as the table.
                        var cquery = new CQuery(1, "ClassName", selectedTableName);
                        MessageBus.sendQuery(cquery);
                        substance_result = cquery.getParameter("Object", (IBurnableSubstance?)null);

                        if (substance_result != null)
                        {
                            // Notifications are switched off while values are set one by one and
                            // switched back on afterwards.
                            substance_result.IsChangeNotificationEnabled = false;
                            foreach (var kvp in kvps)
                            {
                                if (kvp.Key == "Type" || kvp.Key == "Subtype")
                                    continue;

                                // Grid keys are mapped to model property names through db_cols;
                                // keys without a column are skipped.
                                var col = DBSubstancesCols.db_cols.Find(x => x.Name == kvp.Key);
                                if (col != null)
                                {
                                    var ok = substance_result.setPropertyValue(col.PropertyName, kvp.Value);
                                }
                            }
                            substance_result.IsChangeNotificationEnabled = true;

                            // The new object is attached to its model's substance manager after
                            // its values are set.
                            substance_result.setParent(substance_result.Model.getFirstObject<ISubstanceManager>());

                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorMessageDialog.ShowErrorMessageWithStackTrace(ex, "Ошибка при работе с базой данных");
            }

            return false;
        }

        #endregion

        #region Window events

        /// <summary>
        /// Min sizes are multiplied by the configured UI scale, and the scale is exposed as the
        /// "UIScale" resource for markup.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var scale = ConfigBus.UIScale;
            Resources["UIScale"] = scale;
            MinWidth *= scale;
            MinHeight *= scale;
        }

        private void Window_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Closing with Escape sets no DialogResult, so ShowDialog returns false.
            if (e.Key == Key.Escape)
                Close();
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            // The window state and integer bounds are saved under the DBWindow* keys that
            // Window_Initialized reads back.
            ConfigBus.setParameter("DBWindowState", WindowState.ToString());
            ConfigBus.setParameter("DBWindowLeft", (int)this.Left);
            ConfigBus.setParameter("DBWindowTop", (int)this.Top);
            ConfigBus.setParameter("DBWindowWidth", (int)this.Width);
            ConfigBus.setParameter("DBWindowHeight", (int)this.Height);
        }

        /// <summary>
        /// Restores the saved state, falling back to Normal when the stored text does not parse.
        /// Bounds are applied only when the window is not maximized. Missing values default to
        /// position 0,0 and the current size, and non-positive sizes keep the current size.
        /// </summary>
        private void Window_Initialized(object sender, EventArgs e)
        {
            var windowStateStr = ConfigBus.getParameter("DBWindowState", WindowState.Normal.ToString());
            if (!Enum.TryParse(windowStateStr, out WindowState windowState))
                windowState = WindowState.Normal;

            WindowState = windowState;

            // вход в полноэкранный режим перекриет координаты экрана. Надо их заранее записать
            if (windowState != WindowState.Maximized)
            {
                Left = ConfigBus.getParameter("DBWindowLeft", 0);
                Top = ConfigBus.getParameter("DBWindowTop", 0);
                var width = ConfigBus.getParameter("DBWindowWidth", (int)this.Width);
                var height = ConfigBus.getParameter("DBWindowHeight", (int)this.Height);
                if (width > 0)
                    this.Width = width;
                if (height > 0)
                    this.Height = height;
            }
        }

        #endregion
    }
}
