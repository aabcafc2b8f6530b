/*
 * Inserts substance rows into a named table, keyed by the Name value. A row is added only when it
 * has a non-empty Name that no existing row in that table already has.
 */
using Microsoft.Data.Sqlite;
using System.Collections.Generic;

namespace Categories.DB_SQLITE
{
    public class SQLiteHelper
    {
        public static void addRowToDB(SqliteConnection dbConnection, string table_name, Dictionary<string, string> db_data)
        {
            string str_name = string.Empty;
            if (db_data.ContainsKey("Name"))
                str_name = db_data["Name"];

            if (str_name.Length > 0 && !existInDB(dbConnection, table_name, str_name))
            {
                string str_cols_name = string.Empty;
                string str_cols_data = string.Empty;
                var parameters = new List<SqliteParameter>();
                int index = 0;

                foreach (var data in db_data)
                {
                    if (str_cols_name.Length > 0)
                        str_cols_name += ", ";
                    str_cols_name += data.Key;

                    if (str_cols_data.Length > 0)
                        str_cols_data += ", ";
                    string param_name = "@p" + index++;
                    str_cols_data += param_name;
                    parameters.Add(new SqliteParameter(param_name, data.Value ?? string.Empty));
                }

                str_cols_name = "(" + str_cols_name + ")";
                str_cols_data = "(" + str_cols_data + ")";

                string insertStatement = "insert into " + table_name + str_cols_name + " values" + str_cols_data;

                var command = new SqliteCommand(insertStatement, dbConnection);
                command.Parameters.AddRange(parameters);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns true as soon as one row's Name matches exactly; a null name is compared as an
        /// empty string.
        /// </summary>
        public static bool existInDB(SqliteConnection dbConnection, string table_name, string name)
        {
            bool b_result = false;

            string selectStatement = "select * from " + table_name + " where Name=@name";
            var selectCommand = new SqliteCommand(selectStatement, dbConnection);
            selectCommand.Parameters.AddWithValue("@name", name ?? string.Empty);
            SqliteDataReader reader = selectCommand.ExecuteReader();
            if (reader.Read())
                b_result = true;

            return b_result;
        }
    }
}
