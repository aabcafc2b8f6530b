/*
 * Creates a SQLite substance database by opening one connection to the given path and creating six
 * tables on it. Each table gets only the columns that the shared column list tags with that
 * table's name. Tables that already exist are left as they are.
 */
using Categories.DB_SQLITE.DBCols;
using Microsoft.Data.Sqlite;
using System.Collections.Generic;

namespace Categories.DB_SQLITE
{
    public class CCategoriesDBSQLITE
    {
        #region Constructors
        public CCategoriesDBSQLITE()
        {
        }
        #endregion

        #region Public methods
        public void create_db(string db_path)
        {
            using (SqliteConnection dbConnection = new SqliteConnection("Data Source=" + db_path))
            {
                dbConnection.Open();
                {
                    create_table(dbConnection, "CSingleLiquid", DBSubstancesCols.db_cols);
                    create_table(dbConnection, "CMixtureLiquid", DBSubstancesCols.db_cols);
                    create_table(dbConnection, "CSingleGas", DBSubstancesCols.db_cols);
                    create_table(dbConnection, "CMixtureGas", DBSubstancesCols.db_cols);
                    create_table(dbConnection, "CSolid", DBSubstancesCols.db_cols);
                    create_table(dbConnection, "CDust", DBSubstancesCols.db_cols);
                }
                dbConnection.Close();
            }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Starts the column list with its own autoincrement ID key and skips the list's ID entry.
        /// It then adds each column whose tags include table_name, in list order. For CSolid this
        /// gives ID plus Name, Alias, Description, LowerHeatingValue_MJ_per_kg,
        /// CriticalDensityOfTheIncidentRadiantFlux_kW_dot_m__2, MassBurningRate_kg_per_m2_per_s and
        /// AboutSubstance.
        /// </summary>
        private void create_table(SqliteConnection dbConnection, string table_name, List<DBCol> db_cols)
        {
            string create_query = "ID INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL";

            foreach (var col in db_cols)
            {
                if (col.Name == "ID")
                    continue;
                else if (col.isContain(table_name))
                    create_query = create_query + ", " + col.Name + " " + col.ColType;
            }

            if (create_query.Length > 0)
            {
                string strCMD = "CREATE TABLE IF NOT EXISTS " + table_name + "(" + create_query + ")";

                using (SqliteCommand command = new SqliteCommand(strCMD, dbConnection))
                {
                    command.ExecuteNonQuery();
                }
            }
        }
        #endregion
    }
}
