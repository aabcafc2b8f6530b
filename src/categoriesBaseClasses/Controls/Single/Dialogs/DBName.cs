/*
 * Represents database rows as string lists whose column meaning comes from a static map of table
 * name to column names, shared by every DBName. AddColsNames must register a table's columns
 * before its rows can answer GetByName, Update, GetCopyUser or GetKeyValuePair, and unregistered
 * tables yield empty results. The subclasses only choose a background brush from
 * DBManagerSingleWindow. DBNamesItemsSource keeps a saved full list that ApplyFilter narrows by
 * Name or Alias.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace categories.Controls.Single.Dialogs
{
    public class DBName
    {
        /// <summary>
        /// The map is static and keyed by table name, so it outlives instances, and the first
        /// registration for a table stays until ClearColsNames.
        /// </summary>
        private static readonly Dictionary<string, List<string>> _cols_names = new Dictionary<string, List<string>>();

        private readonly List<string> _data;

        private readonly string _table_name;

        public string TableName => _table_name;

        public string Name
        {
            get => GetByName("Name");
        }

        public virtual Brush BGColor => null;

        public static void ClearColsNames() => _cols_names.Clear();

        public static void AddColsNames(string table_name, List<string> cols_names)
        {
            if (_cols_names.ContainsKey(table_name)) return;
            _cols_names[table_name] = cols_names;
        }

        public DBName(string table_name, List<string> data)
        {
            _table_name = table_name;
            _data = data;
        }

        public string GetByName(string name)
        {
            // Looks up the column's index in the registered list and returns that cell. For
            // example, columns [ID, Name] with data ["3","Water"] give "Water" for "Name". An
            // unknown table or column gives an empty string.
            if (_cols_names.TryGetValue(_table_name, out List<string> table_cols))
            {
                int ind = table_cols.IndexOf(name);
                if (ind >= 0) return _data[ind];
            }

            return string.Empty;
        }

        public void Update(List<KeyValuePair<string, string>> updatingData)
        {
            // Keys that are not registered columns are ignored, and the list is changed in place.
            if (!_cols_names.TryGetValue(_table_name, out List<string> table_cols)) return;
            foreach (KeyValuePair<string, string> pair in updatingData)
            {
                int ind = table_cols.IndexOf(pair.Key);
                if (ind >= 0) _data[ind] = pair.Value;
            }
        }

        public DBName_user GetCopyUser(string copyId, string copyName)
        {
            // The data list is copied, so edits to the copy do not reach this row.
            List<string> new_data = new List<string>(_data);

            DBName_user copy_db_name = new DBName_user(TableName, new_data);

            if (_cols_names.TryGetValue(_table_name, out List<string> db_cols))
            {
                // ID and Name are replaced only when ID is registered; without an ID column the
                // copy keeps the original values.
                int ind = db_cols.IndexOf("ID");
                if (ind >= 0)
                {
                    copy_db_name._data[ind] = copyId;

                    ind = db_cols.IndexOf("Name");
                    if (ind >= 0)
                    {
                        copy_db_name._data[ind] = copyName;
                        return copy_db_name;
                    }
                }
            }

            return copy_db_name;
        }

        public List<KeyValuePair<string, string>> GetKeyValuePair()
        {
            List<KeyValuePair<string, string>> res = new List<KeyValuePair<string, string>>();

            // Pairs cell i with registered column i, giving the same column/value form that Update
            // and DBManager.add/updateByID take.
            if (_cols_names.ContainsKey(_table_name))
            {
                List<string> db_cols = _cols_names[_table_name];
                for (int i = 0; i < _data.Count; i++)
                    res.Add(new KeyValuePair<string, string>(db_cols[i], _data[i]));
            }

            return res;
        }

    }

    public class DBName_user : DBName
    {
        public DBName_user(string table_name, List<string> data) : base(table_name, data) { }

        public override Brush BGColor => DBManagerSingleWindow.Background_brush_user;

    }

    public class DBName_wiki : DBName
    {
        public DBName_wiki(string table_name, List<string> data) : base(table_name, data) { }

        public override Brush BGColor => DBManagerSingleWindow.Background_brush_wiki;

    }

    public class DBNamesItemsSource : System.Collections.ObjectModel.ObservableCollection<DBName>
    {
        private readonly List<DBName> _all_items = new List<DBName>();

        /// <summary>
        /// Works on the snapshot taken by SaveItems, so items added after the last SaveItems are
        /// lost on the next filter. Matching is a case-insensitive substring test in the current
        /// culture on Name or Alias, and an empty filter restores every saved item.
        /// </summary>
        public void ApplyFilter(string filterName)
        {
            Items.Clear();

            if (filterName.Length > 0)
            {
                foreach (DBName db_name in _all_items)
                    if (db_name.GetByName("Name").IndexOf(filterName, 0, System.StringComparison.CurrentCultureIgnoreCase) >= 0 ||
                        db_name.GetByName("Alias").IndexOf(filterName, 0, System.StringComparison.CurrentCultureIgnoreCase) >= 0)
                        Items.Add(db_name);
            }
            else
            {
                ((List<DBName>)Items).AddRange(_all_items);
            }

            // Changing Items directly raises no collection events, so one Reset notification is
            // sent at the end.
            OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
        }

        public void SaveItems()
        {
            // Takes the current contents as the full list for later ApplyFilter calls.
            _all_items.Clear();
            _all_items.AddRange(Items);
        }

    }

}
