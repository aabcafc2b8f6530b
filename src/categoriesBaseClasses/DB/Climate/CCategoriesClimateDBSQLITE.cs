/*
 * Wraps a SQLite connection to a climate database file kept in a given folder. Open must be called
 * first. It closes any earlier connection and opens DBFileName inside the folder. Region and city
 * names resolve to row IDs through the Regions and Cities tables. The IDs then select the Climate
 * rows, which are returned as column-name-to-number dictionaries. The two name-list methods return
 * empty lists while no connection is open. Dispose closes the connection.
 */
using System;
using System.Collections.Generic;
using Microsoft.Data.Sqlite; 

namespace categories.DB.Climate
{
    public class CCategoriesClimateDBSQLITE : IDisposable
    {
        /// <summary>
        /// A null connection marks the database as closed, and the list methods check for it.
        /// </summary>
        SqliteConnection _dbConnection = null;
        private string _last_db_path = "";

        /// <summary>
        /// Change this before calling Open to read a different file in the same folder.
        /// </summary>
        public string DBFileName { get; set; } = "Climate.db";

        // конструктор
        public CCategoriesClimateDBSQLITE()
        {
        }

        public void Dispose()
        {
            Close();
        }

        // путь и имя файла БД
        string GetFullPathDB(string db_path)
        {
            // For folder "Data" and the default name, the path is "Data\Climate.db".
            return db_path + "\\" + DBFileName;
        }

        // открытие
        public void Open(string db_path)
        {
            Close(); // на всякий случай закрываем, вдруг осталась открытой...
            // открытие климатической БД SQLITE
            _dbConnection = new SqliteConnection(@"Data Source=" + GetFullPathDB(db_path));
            _dbConnection.Open();
            // The folder is recorded only after the connection has opened without throwing.
            _last_db_path = db_path;
        }

        // закрытие
        void Close()
        {
            if (_dbConnection != null)
            {
                // закрытие
                _dbConnection.Close();
                _dbConnection.Dispose();
                _dbConnection = null; // сигнал закрытия для методов
            }
        }

        // получить код региона
        long GetRegionID(string RegionName, bool check_exist = true)
        {
            // -1 is returned when no region has this name.
            long id = -1;

            // COUNT makes the query return exactly one row even without a match. When the count is
            // 0 the ID column is not read and -1 is kept.
            string selectQuery = "SELECT COUNT(ID), ID FROM Regions WHERE REGION=@region;";

            using (var command = new SqliteCommand(selectQuery, _dbConnection))
            {
                // A null name is searched as an empty string.
                command.Parameters.AddWithValue("@region", RegionName ?? string.Empty);
                using (var reader = command.ExecuteReader())
                {
                    if (reader.Read()) // только первую 
                    {
                        var count = long.Parse(reader[0].ToString());
                        if (count > 0) id = long.Parse(reader[1].ToString());
                    }
                }
            }

            return id;
        }

        // получить код города
        long GetCityID(string CityName)
        {
            long id = -1;

            string selectQuery = "SELECT COUNT(ID), ID FROM Cities WHERE CITY=@city;";

            using (var command = new SqliteCommand(selectQuery, _dbConnection))
            {
                command.Parameters.AddWithValue("@city", CityName ?? string.Empty);
                using (var reader = command.ExecuteReader())
                {
                    if (reader.Read()) // только первую 
                    {
                        var count = long.Parse(reader[0].ToString());
                        if (count > 0) id = long.Parse(reader[1].ToString());
                    }
                }
            }

            return id;
        }

        double StringToDouble(string s)
        {
            // Parsing uses the current culture. Text that does not parse, such as an empty value,
            // becomes NaN instead of throwing.
            if (double.TryParse(s, out var val)) return val;
            return double.NaN;
        }

        // получить список районов
        public List<string> GetRegionsNames()
        {
            var lst = new List<string>();

            if (_dbConnection == null) return lst;

            string selectQuery = "SELECT REGION FROM Regions;";

            using (var command = new SqliteCommand(selectQuery, _dbConnection))
            {
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                        lst.Add(reader[0].ToString());
                }
            }

            // The names are sorted in memory with the default string comparison, whatever order
            // the table holds.
            lst.Sort();

            return lst;
        }

        // получить список городов
        public List<string> GetCitiesNames(string RegionFilter)
        {
            var lst = new List<string>();

            if (_dbConnection == null) return lst;

            // A null or empty filter lists every city.
            if (string.IsNullOrEmpty(RegionFilter))
            {
                string selectQuery = "SELECT CITY FROM Cities ORDER BY CITY ASC;";

                using (var command = new SqliteCommand(selectQuery, _dbConnection))
                {
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                            lst.Add(reader[0].ToString());
                    }
                }
            }
            else
            {
                // An unknown region yields -1, so the query returns only cities whose REGIONID is
                // -1.
                var rid = GetRegionID(RegionFilter).ToString();

                string selectQuery = "SELECT CITY FROM Cities WHERE REGIONID=" + rid + ";";

                using (var command = new SqliteCommand(selectQuery, _dbConnection))
                {
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                            lst.Add(reader[0].ToString());
                    }
                }
            }

            // Both branches end sorted the same way, although the unfiltered query already orders
            // by CITY.
            lst.Sort();

            return lst;
        }

        // получить лщбласть по коду
        string GetRegionName(long RegionID)
        {
            // An empty string is returned when no region has this ID.
            string retVal = "";

            string selectQuery = "SELECT REGION FROM Regions WHERE ID='" + RegionID.ToString() + "';";

            using (var command = new SqliteCommand(selectQuery, _dbConnection))
            {
                using (var reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        retVal = reader[0].ToString();
                    }
                }
            }

            return retVal;
        }

        // получить название региона по городу
        public string GetRegionName(string CityName)
        {
            string retVal = "";

            // As in the ID lookups, COUNT guarantees one row, and a count of 0 leaves the result
            // empty.
            string selectQuery = "SELECT COUNT(ID), REGIONID FROM Cities WHERE CITY=@city;";

            using (var command = new SqliteCommand(selectQuery, _dbConnection))
            {
                command.Parameters.AddWithValue("@city", CityName ?? string.Empty);
                using (var reader = command.ExecuteReader())
                {
                    if (reader.Read()) // только первую 
                    {
                        var count = long.Parse(reader[0].ToString());
                        if (count > 0)
                        {
                            long key = long.Parse(reader[1].ToString());

                            // The region name comes from a second query run while this reader is
                            // still open on the same connection.
                            retVal = GetRegionName(key);
                        }
                    }
                }
            }

            return retVal;
        }

        // получить климат по имени 
        public Dictionary<string, double> GetClimate(string CityName)
        {
            // The result maps each column name of the matching Climate row to its numeric value.
            var _Climat_Temperatures = new Dictionary<string, double>();

            // читаем запись по id
            string selectQuery = "SELECT * FROM Climate WHERE CITYID=" + GetCityID(CityName).ToString() + "; ";

            // An unknown city becomes CITYID -1, which gives an empty dictionary when no row has
            // that ID.
            using (var command = new SqliteCommand(selectQuery, _dbConnection))
            {
                using (var reader = command.ExecuteReader())
                {
                    // Every column is converted, including ID columns. If several rows match,
                    // later rows overwrite earlier values, so the last row read wins.
                    while (reader.Read())
                    {
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            _Climat_Temperatures[reader.GetName(i)] = StringToDouble(reader[i].ToString());
                        }
                    }
                }
            }

            return _Climat_Temperatures;
        }
    }
}
