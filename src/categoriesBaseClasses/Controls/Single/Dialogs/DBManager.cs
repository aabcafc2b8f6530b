/*
 * Manages one SQLite connection to a substances database file and runs reads and edits against the
 * table named by CurrentTable. Callers set Path, and optionally CreateDBIfNotExist, before open().
 * open() removes a zero-length file, may create a fresh database, adds missing columns to older
 * tables, then keeps a connection in _dbConnection. The query methods use _dbConnection and
 * CurrentTable, so open() must succeed and CurrentTable must be set first. Column lists come from
 * DBSubstancesCols.db_cols filtered by table, and close() or Dispose() releases the connection.
 */
using telrara.Buses;
using telrara.Common;
using Categories.DB_SQLITE;
using Categories.DB_SQLITE.DBCols;
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Linq;

namespace categories.Controls.Single.Dialogs
{

    public sealed class DBManager : IDisposable
    {

        /// <summary>
        /// Null until open() succeeds and again after close(); IsTableExist checks it, while the
        /// other query methods use it directly.
        /// </summary>
        private SqliteConnection _dbConnection;

        /// <summary>
        /// Used both for the file-system checks in open() and as the SQLite Data Source.
        /// </summary>
        public string Path { set; get; }

        /// <summary>
        /// Placed directly into the SQL text of the query methods and also used to select this
        /// table's columns from DBSubstancesCols.db_cols.
        /// </summary>
        public string CurrentTable { set; get; }

        public bool IsUserDB { set; get; } = false;

        /// <summary>
        /// When true, open() builds a new database through CCategoriesDBSQLITE.create_db if the
        /// file is absent.
        /// </summary>
        public bool CreateDBIfNotExist { set; get; } = true;

        public DBManager()
        {
            Path = string.Empty;
            _dbConnection = null;

        }

        /// <summary>
        /// Открыть существующий файл БД
        /// </summary>
        /// <returns></returns>
        public string open()
        {
            // Returns an empty string on success, otherwise an error message. Exceptions from any
            // step, including the schema upgrade, are caught and their message returned, so
            // callers check the string rather than catching.
            LogBus.Logger.Info("Try open DB: " + Path);
            string res = string.Empty;

            try
            {
                if (!string.IsNullOrEmpty(Path))
                {
                    System.IO.FileInfo db_file_info = new System.IO.FileInfo(Path);
                    // A zero-length file is deleted first so that, with CreateDBIfNotExist, it is
                    // recreated as a full database instead of being opened empty.
                    if (db_file_info.Exists        &&       
                        db_file_info.Length == 0
                        )
                    {
                        LogBus.Logger.Info("Found file zero length. Try deleting file: " + Path);
                        System.IO.File.Delete(Path);
                        // FileInfo caches Exists after first use, so a new instance is needed to
                        // see the deletion.
                        db_file_info = new System.IO.FileInfo(Path);
                        if(!db_file_info.Exists) LogBus.Logger.Info("File success deleted. File: " + Path + " not found");
                    }

                    if (!db_file_info.Exists && CreateDBIfNotExist)
                    {
                        LogBus.Logger.Info("Try create new file DB: " + Path);
                        CCategoriesDBSQLITE db = new CCategoriesDBSQLITE();
                        db.create_db(Path);
                        if(System.IO.File.Exists(Path)) LogBus.Logger.Info("File DB created success: " + Path);
                    }

                    // Checks the disk again instead of db_file_info, because create_db may have
                    // just produced the file.
                    if (System.IO.File.Exists(Path))
                    {
                        // The schema upgrade runs on its own short-lived connection before the
                        // long-lived one is opened.
                        check_and_convert_db();

                        _dbConnection = new SqliteConnection("Data Source=" + Path);
                        _dbConnection.Open();
                        LogBus.Logger.Info("Connection to DB: " + Path);
                    }
                    else
                    {
                        res = "Файл не существует: " + Path;
                        LogBus.Logger.Error("File '" + Path + "' not exist");
                    }
                }
                else
                {
                    res = "Не задан путь к БД";
                    LogBus.Logger.Error("Path to DB empty");
                }
            }
            catch (Exception e)
            {
                res = e.Message;
                LogBus.Logger.Error("DBManager exception: " + res);
            }

            return res;
        }

        private void check_and_convert_db()
        {
            using (var dbConnectionConvert = new SqliteConnection("Data Source=" + Path))
            {
                dbConnectionConvert.Open();

                // Перечень таблиц для совместимости со старой структурой БД в которой были только столбцы объявленные ниже
                string[] table_names = new string[] {
                    "CSingleLiquid",
                    "CMixtureLiquid",
                    "CSingleGas",
                    "CMixtureGas",
                    "CSolid",
                    "CDust"
                };

                foreach (string tableName in table_names)
                {
                    List<string> cols_names = getAllColsNames(dbConnectionConvert, tableName);

                    foreach(DBCol db_col in DBSubstancesCols.db_cols.Where(c => c.isContain(tableName)))
                    {
                        // Name is never added by this step, even when it is absent from the file.
                        if (db_col.Name.Equals("Name")) continue;

                        if (!cols_names.Contains(db_col.Name))
                        {
                            using (var command = new SqliteCommand("ALTER TABLE " + tableName + " ADD COLUMN " + db_col.Name + " " + db_col.ColType + ";", dbConnectionConvert))
                            {
                                command.ExecuteNonQuery();
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Same as close(), so a using block around DBManager releases the connection.
        /// </summary>
        public void Dispose()
        {
            close();
        }

        /// <summary>
        /// Does nothing before open() or on a second call, because _dbConnection is then null.
        /// </summary>
        public void close()
        {
            if (_dbConnection != null)
            {
                _dbConnection.Close();
                _dbConnection.Dispose();
                _dbConnection = null;

                LogBus.Logger.Info("DB closed");
            }
        }

        /// <summary>
        /// Проверить наличие таблицы в БД
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public bool IsTableExist(string tableName)
        {
            if (_dbConnection == null) throw new Exception("Data base is closed.");

            string query = "SELECT count(*) FROM sqlite_master WHERE type='table' AND name=@name";
            using (var command = new SqliteCommand(query, _dbConnection))
            {
                // A null tableName is bound as an empty string.
                command.Parameters.AddWithValue("@name", tableName ?? string.Empty);
                // SELECT count(*) вернет 0 если таблица не существует
                return (Int64)command.ExecuteScalar() != 0;
            }
        }

        /// <summary>
        /// Получить все имена столбцов в таблице
        /// </summary>
        /// <param name="dbConnection"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public List<string> getAllColsNames(SqliteConnection dbConnection, string tableName)
        {
            List<string> cols_names = new List<string>();

            string query = "pragma table_info(" + tableName + ")";

            using (var command = new SqliteCommand(query, dbConnection))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    var col_name = reader["name"].ToString();
                    if (DBSubstancesCols.db_cols.Exists(x => x.Name.Equals(col_name))) cols_names.Add(col_name);
                }
            }

            return cols_names;
        }

        public List<string> getSubstanceNamesInCurrentTable()
        {
            List<string> names = new List<string>();

            // Reads the first column of every row; no ORDER BY is given, so order is whatever
            // SQLite returns.
            string query = "select name from " + CurrentTable;

            using (var command = new SqliteCommand(query, _dbConnection))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                    names.Add(reader.GetString(0));
            }

            return names;
        }

        public void getAllData(out List<string> colNames, out List<List<string>> data)
        {
            // colNames follows db_cols declaration order for CurrentTable, and each row in data
            // holds one string per column at the same index.
            List<DBCol> all_cols = DBSubstancesCols.db_cols.Where(x => x.isContain(CurrentTable)).ToList();
            colNames = all_cols.Select(x => x.Name).ToList();
            // Every column is cast to text in SQL, so all cells arrive as strings regardless of
            // stored type.
            string cols_str = string.Join(", ", colNames.Select(x => "CAST(" + x + " AS VARCHAR)"));

            // Setup the command.
            string query = "select " + cols_str + " from " + CurrentTable;

            data = new List<List<string>>();

            using (var command = new SqliteCommand(query, _dbConnection))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    List<string> v = new List<string>();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        // A NULL cell becomes an empty string, since DBNull.ToString() is empty.
                        string read_val = reader[i].ToString();
                        // Index i is valid in all_cols because the select list was built from that
                        // same list. Double cells that TryStrToDouble accepts are re-formatted
                        // with double.ToString in the current culture, and others are kept as
                        // read.
                        if (all_cols[i] is DBColDouble && CCommonFunctions.TryStrToDouble(read_val, out double d)) v.Add(d.ToString());
                        else v.Add(read_val);
                    }
                    data.Add(v);
                }
            }
        }

        public void deleteByID(string id)
        {
            // A null or empty id does nothing; otherwise rows whose ID equals the bound value are
            // removed.
            if (!string.IsNullOrEmpty(id))
            {
                string query = "delete from " + CurrentTable + " where ID=@id";
                using (var command = new SqliteCommand(query, _dbConnection))
                {
                    command.Parameters.AddWithValue("@id", id);
                    command.ExecuteNonQuery();
                }
            }
        }

        public void updateByID(string id, List<KeyValuePair<string, string>> data)
        {
            // Column keys go into the SQL text and values are bound as @p0, @p1… in list order.
            // For example, [(Name,"A"),(Alias,"B")] gives "update T set Name=@p0, Alias=@p1 where
            // ID=@id". An empty list leaves "set  where", and ExecuteNonQuery throws.
            if (string.IsNullOrEmpty(id)) return;

            string key_values = string.Empty;
            List<SqliteParameter> parameters = new List<SqliteParameter>();
            foreach (KeyValuePair<string, string> pair in data)
            {
                if (key_values.Length > 0) key_values += ", ";
                string param_name = "@p" + parameters.Count;
                key_values += pair.Key + "=" + param_name;
                parameters.Add(new SqliteParameter(param_name, pair.Value));
            }

            string query = "update " + CurrentTable + " set " + key_values + " where ID=@id";
            using (var command = new SqliteCommand(query, _dbConnection))
            {
                command.Parameters.AddRange(parameters);
                command.Parameters.AddWithValue("@id", id);
                int n = command.ExecuteNonQuery();
            }
        }

        public void add(List<KeyValuePair<string, string>> data)
        {
            // Builds matching column and parameter lists in the same order. For example,
            // [(Name,"A"),(ID,"7")] gives "insert into T(Name, ID) values(@p0, @p1)". No ID is
            // produced here; getLastID reads the largest one afterwards.
            string keys = string.Empty;
            string vals = string.Empty;
            List<SqliteParameter> parameters = new List<SqliteParameter>();

            foreach (KeyValuePair<string, string> pair in data)
            {
                if (keys.Length > 0) keys += ", ";
                keys += pair.Key;

                if (vals.Length > 0) vals += ", ";
                string param_name = "@p" + parameters.Count;
                vals += param_name;
                parameters.Add(new SqliteParameter(param_name, pair.Value));
            }
            keys = "(" + keys + ")";
            vals = "(" + vals + ")";


            string query = "insert into " + CurrentTable + keys + " values" + vals;
            using (var command = new SqliteCommand(query, _dbConnection))
            {
                command.Parameters.AddRange(parameters);
                command.ExecuteNonQuery();
            }
        }

        public string getLastID()
        {
            string res = string.Empty;

            // COALESCE turns an empty table's NULL maximum into 0, so an empty table yields "0"
            // rather than an empty string.
            string query =
                "select COALESCE(MAX(ID), 0) AS ID from " + CurrentTable;

            using (var command = new SqliteCommand(query, _dbConnection))
            {
                using (var reader = command.ExecuteReader())
                {
                    if (reader.Read()) res = reader["ID"].ToString();
                }
            }

            return res;
        }

    }

}
