/*
 * Tests the substance database, the climate database and substance selection against copies of the
 * shipped SQLite files in a temporary folder that is deleted afterwards. Each test opens databases
 * through DBManager and reads tables with load, which also registers each table's column names in
 * DBName's static list. That is why tests call DBName.ClearColsNames before loading. The
 * user-record test adds, edits, copies and deletes rows the way the substance window's buttons do.
 * The selection test turns a chosen row into a project substance through MessageBus queries. The
 * climate test reads a city temperature and stores it in the project settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Microsoft.Data.Sqlite;

using telrara.Buses;
using telrara.Common;
using telrara.Executors;
using telrara.Info;
using telrara.Objects;
using categories.BaseClasses;
using categories.Controls.Single.Dialogs;
using categories.DB.Climate;
using Categories.DB_SQLITE.DBCols;

using Xunit;

namespace Categories.Tests
{
    /// <summary>
    /// База веществ и климатическая база (и выбор вещества): на копиях поставляемых файлов во временной папке.
    /// </summary>
    public class DatabaseTests : IDisposable
    {
        /// <summary>
        /// These are all six substance tables. The shipped database has rows in every one of them
        /// except CMixtureGas.
        /// </summary>
        private static readonly string[] Tables = { "CSingleGas", "CMixtureGas", "CSingleLiquid", "CMixtureLiquid", "CDust", "CSolid" };
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own folder.
        /// </summary>
        private readonly string _tmp = Directory.CreateTempSubdirectory("cat_db").FullName;

        public void Dispose()
        {
            // Pooled SQLite connections keep the database files open. Clearing the pools releases
            // them so the recursive delete can remove the folder.
            SqliteConnection.ClearAllPools();
            Directory.Delete(_tmp, true);
        }

        // копия при первом запуске, как при старте программы
        private string shipped(string name, string dst)
        {
            // Places a copy of the file from the program's data/db folder at dst and returns dst,
            // so the shipped file itself is never changed.
            CCommonFunctions.CheckFileAndReplaceIfDifferent(CCommonFunctions.getFullFileNameFromExeApp("data/db/" + name), dst);
            return dst;
        }

        private static DBManager open(string path, bool user)
        {
            // IsUserDB decides whether load wraps rows as DBName_user or as DBName.
            var m = new DBManager { Path = path, IsUserDB = user };
            // Every path opened here is expected to give an empty string from open, including
            // paths whose file does not exist yet.
            Assert.Equal(string.Empty, m.open());
            return m;
        }

        // как DBManagerSingleWindow.Load_table
        private static List<DBName> load(DBManager m, string table)
        {
            // getAllData reads the table named in CurrentTable, so it must be set first.
            m.CurrentTable = table;
            m.getAllData(out var cols, out var rows);
            // The column names are registered per table in DBName's static state before the rows
            // are wrapped, so each record can resolve GetByName against them.
            DBName.AddColsNames(table, cols);
            return rows.Select(r => m.IsUserDB ? new DBName_user(table, r) : new DBName(table, r)).ToList();
        }

        [Fact]
        public void BuiltInDbListsTablesAndSubstanceValues()
        {
            using var db = open(shipped("Categories.db", Path.Combine(_tmp, "Categories.db")), false);
            DBName.ClearColsNames();
            var all = Tables.SelectMany(t => load(db, t)).ToList();
            // CMixtureGas is absent because the shipped database has no rows in it. Distinct plus
            // OrderBy makes the check independent of row order.
            Assert.Equal(new[] { "CDust", "CMixtureLiquid", "CSingleGas", "CSingleLiquid", "CSolid" }, all.Select(x => x.TableName).Distinct().OrderBy(x => x));
            Assert.False(db.IsTableExist("Wiki"));

            var methane = all.Single(x => x.Name == "Метан");
            Assert.Equal("CSingleGas", methane.TableName);
            Assert.Equal("CH4", methane.GetByName("Alias"));
            Assert.Equal(50.0, double.Parse(methane.GetByName("LowerHeatingValue_MJ_per_kg")));
            Assert.Equal(16.04, double.Parse(methane.GetByName("MolarMass_kg_per_kmol")));
            // Every column defined for CSingleGas appears as exactly one key-value pair of the
            // record, no more and no fewer.
            Assert.Equal(DBSubstancesCols.db_cols.Count(c => c.isContain("CSingleGas")), methane.GetKeyValuePair().Count);
        }

        [Fact]
        public void UserRecordIsAddedEditedCopiedAndDeleted()
        {
            using var db = open(shipped("Categories.db", Path.Combine(_tmp, "Categories.db")), false);
            // CategoriesUser.db does not exist yet, and opening it as a user database creates it
            // with empty tables.
            using var user = open(Path.Combine(_tmp, "CategoriesUser.db"), true);
            DBName.ClearColsNames();
            load(db, "CSingleLiquid");
            Assert.Empty(load(user, "CSingleLiquid"));

            // Create_Button_Click
            user.CurrentTable = "CSingleLiquid";
            // ID is left out so the database assigns it; getLastID then reads that value back.
            var fields = DBSubstancesCols.db_cols.Where(x => x.isContain("CSingleLiquid")).Select(x => x.Name).Where(x => x != "ID");
            var newName = telrara.Properties.Resources.NewRecord;
            // Only Name gets a value. Every other column is stored as an empty string.
            user.add(fields.Select(x => new KeyValuePair<string, string>(x, x == "Name" ? newName : "")).ToList());
            var id = user.getLastID();
            var rec = load(user, "CSingleLiquid").Single();
            Assert.Equal(id, rec.GetByName("ID"));
            Assert.Equal(newName, rec.Name);
            // With one record named newName already in the table, the counter helper proposes the
            // same name with " (2)" appended.
            Assert.Equal(newName + " (2)", newName.GetNewNameWithCounter(user.getSubstanceNamesInCurrentTable()));

            // Apply_Button_Click
            var edit = new List<KeyValuePair<string, string>> { new("Name", "Мой растворитель"), new("Density_kg_per_m3", "870.5") };
            // updateByID changes the stored row. rec.Update keeps the in-memory record in step, as
            // the window does, and the reload below proves the database side.
            user.updateByID(id, edit);
            rec.Update(edit);
            var saved = load(user, "CSingleLiquid").Single();
            Assert.Equal("Мой растворитель", saved.Name);
            Assert.Equal(870.5, double.Parse(saved.GetByName("Density_kg_per_m3")));

            // Copy_Button_Click: встроенная запись копируется в пользовательскую базу
            var acetone = load(db, "CSingleLiquid").Single(x => x.Name == "Ацетон");
            var copyName = $"{acetone.Name} - {telrara.Properties.Resources.CopyName}";
            // The user copy takes every built-in column except ID, and only Name is replaced by
            // copyName.
            user.add(acetone.GetKeyValuePair().Where(k => k.Key != "ID").Select(k => k.Key == "Name" ? new KeyValuePair<string, string>(k.Key, copyName) : k).ToList());
            // GetCopyUser builds a DBName_user that carries the new ID and name, while the
            // built-in record keeps its own name, as checked below.
            var copy = acetone.GetCopyUser(user.getLastID(), copyName);
            Assert.IsType<DBName_user>(copy);
            var stored = load(user, "CSingleLiquid").Single(x => x.GetByName("ID") == copy.GetByName("ID"));
            Assert.Equal(copyName, stored.Name);
            Assert.Equal(acetone.GetByName("FlashPoint_C"), stored.GetByName("FlashPoint_C"));
            Assert.Equal("Ацетон", acetone.Name);

            // DeleteCurrentRecordFromDBUser
            user.deleteByID(id);
            // Deleting the first user record by ID leaves only the copy in the current table.
            Assert.Equal(new[] { copyName }, user.getSubstanceNamesInCurrentTable());
        }

        /// <summary>
        /// Three cases must all open as complete user databases: a file that does not exist, a
        /// zero-byte file, and an older file whose six tables have only ID and Name plus one row.
        /// </summary>
        [Fact]
        public void MissingEmptyAndOldDbFilesAreMadeUsable()
        {
            var missing = Path.Combine(_tmp, "CategoriesUser.db");
            var empty = Path.Combine(_tmp, "Empty.db");
            File.WriteAllBytes(empty, Array.Empty<byte>());
            var old = Path.Combine(_tmp, "Old.db");
            using (var c = new SqliteConnection("Data Source=" + old))
            {
                c.Open();
                foreach (var t in Tables)
                    new SqliteCommand($"CREATE TABLE {t}(ID INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, Name TEXT); INSERT INTO {t}(Name) VALUES('старое')", c).ExecuteNonQuery();
            }
            foreach (var path in new[] { missing, empty, old })
            {
                using var m = open(path, true);
                foreach (var t in Tables)
                {
                    m.CurrentTable = t;
                    m.getAllData(out var cols, out var rows);
                    // After open, each table has exactly the columns defined for it, in definition
                    // order, so older tables gain their missing columns.
                    Assert.Equal(DBSubstancesCols.db_cols.Where(c => c.isContain(t)).Select(c => c.Name), cols);
                    // The row inserted into the older file survives the upgrade, and the two new
                    // files stay empty.
                    Assert.Equal(path == old ? 1 : 0, rows.Count);
                }
            }
            // With CreateDBIfNotExist false, a missing file is an error. Open returns a message,
            // and no file is created.
            using var off = new DBManager { Path = Path.Combine(_tmp, "none.db"), CreateDBIfNotExist = false };
            Assert.StartsWith("Файл не существует", off.open());
            Assert.False(File.Exists(off.Path));
        }

        [Fact]
        public void ChosenRowBecomesTheLoadingSubstance()
        {
            using var program = new TestProgram();
            // Sends a CREATE_OBJECT query with the class name and optional parent, and returns the
            // object that the handler puts into the query's "Object" parameter.
            IObject create(string cls, IObject? parent = null)
            {
                var q = new CQuery((int)QueryCode.CREATE_OBJECT, "ClassName", cls);
                if (parent != null) q.setParameter("Parent", parent);
                MessageBus.sendQuery(q);
                return q.getParameter<IObject>("Object");
            }
            var manager = create("CSubstanceManager");
            // The loading sits at the bottom of a building, room and placement chain.
            var loading = (IObjectWithSubstance)create("CLiquidLoading", create("CPlacement", create("CRoom", create("CBuilding"))));
            // The project has no substance yet, so the loading cannot pick one without the dialog.
            Assert.False(loading.TrySelectSubstanceFromExisting());

            // AddLoadingInstrument.afterObjectCreate -> DBManagerSingleWindow.Show_dialog_for_select_substance: строка, выбранная в окне
            using var db = open(shipped("Categories.db", Path.Combine(_tmp, "Categories.db")), false);
            DBName.ClearColsNames();
            var row = load(db, "CSingleLiquid").Single(x => x.Name == "Ацетон");
            var kvps = row.GetKeyValuePair().Where(k => k.Key != "ID" && k.Key != "AboutSubstance").ToList(); // List_box_SelectionChanged
            // A query carrying only the table name as ClassName yields a substance object of that
            // class.
            var cquery = new CQuery(1, "ClassName", row.TableName);
            MessageBus.sendQuery(cquery);
            var substance = cquery.getParameter("Object", (IBurnableSubstance?)null)!;
            substance.IsChangeNotificationEnabled = false;
            foreach (var kvp in kvps)
            {
                // Database columns are mapped to object properties through PropertyName, for
                // example FlashPoint_C to Tvsp as checked below. Columns with no definition are
                // skipped.
                var col = DBSubstancesCols.db_cols.Find(x => x.Name == kvp.Key);
                if (col != null) substance.setPropertyValue(col.PropertyName, kvp.Value);
            }
            substance.IsChangeNotificationEnabled = true;
            // The substance is attached to the first substance manager in the model, which is the
            // one created at the start of the test.
            substance.setParent(substance.Model.getFirstObject<ISubstanceManager>());
            loading.Substance = substance;

            Assert.Equal("categories.Objects.CSingleLiquid", substance.GetType().FullName);
            Assert.Same(manager, substance.getParent());
            Assert.Equal("Ацетон", substance.SubstanceName);
            // Each pair links an object property to its source column. The stored value must equal
            // the parsed column text exactly.
            foreach (var (prop, col) in new[] { ("Tvsp", "FlashPoint_C"), ("Ro_liquid", "Density_kg_per_m3"), ("Mmolar", "MolarMass_kg_per_kmol"), ("H", "LowerHeatingValue_MJ_per_kg"), ("A", "ConstantAntoine_A"), ("Clow", "NKPR_percent_of_volume") })
                Assert.Equal(double.Parse(row.GetByName(col)), (double)substance.getProperty(prop)!.getValueAsObject()!);
            Assert.Same(substance, loading.Substance);

            // следующая нагрузка берёт вещество проекта без окна
            var next = (IObjectWithSubstance)create("CLiquidLoading", ((IObject)loading).getParent());
            Assert.True(next.TrySelectSubstanceFromExisting());
            Assert.Same(substance, next.Substance);
        }

        [Fact]
        public void ClimateDbGivesCityTemperature()
        {
            // путь собирается как db_path + "\\" + "Climate.db"
            shipped("Climate.db", Path.Combine(_tmp, "db\\Climate.db"));
            using var climate = new CCategoriesClimateDBSQLITE();
            climate.Open(Path.Combine(_tmp, "db"));
            Assert.Contains("г. Москва", climate.GetRegionsNames());
            Assert.Equal(new[] { "Москва" }, climate.GetCitiesNames("г. Москва"));
            Assert.Equal("г. Москва", climate.GetRegionName("Москва"));
            // An unknown city yields an empty result rather than an error.
            Assert.Empty(climate.GetClimate("Атлантида"));

            // SettingsDialog: город выбран (CbCities_SelectionChanged, SetTemperatureByCity), OK (SaveAndClose)
            using var program = new TestProgram();
            MessageBus.sendQuery((int)QueryCode.CREATE_OBJECT, "ClassName", "CProjectSettings");
            var buffer = new ConfigBusBuffer();
            buffer.initialize();
            buffer.StoredInProject.ClimateCity = "Москва";
            // The value is read from the Temperature entry of the city's climate data. For this
            // city it is 38.0, as checked at the end.
            buffer.StoredInProject.AtmosphereTemperature = climate.GetClimate("Москва")["Temperature"];
            // Save writes the buffered values into the project's CProjectSettings object, which
            // the assertions below read.
            buffer.StoredInProject.Save();
            var settings = program.Model.getFirstObjectByClassName("CProjectSettings");
            // ConfigBus is shared by all tests, so it is reset here. The checks that follow read
            // the settings object, not ConfigBus.
            foreach (var (key, value) in new (string, object)[] { ("AtmosphereTemperature", 61.0), ("DefaultTemperatureOption", 0), ("ClimateRegion", ""), ("ClimateCity", "") })
                ConfigBus.setParameter(key, value); // значения по умолчанию для других тестов
            Assert.Equal(38.0, settings.getPropertyValue<double>("AtmosphereTemperature"));
            Assert.Equal("Москва", settings.getPropertyValue<string>("ClimateCity"));
        }
    }
}
