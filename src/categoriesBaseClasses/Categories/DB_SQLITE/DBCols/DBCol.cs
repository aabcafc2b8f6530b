/*
 * Describes one database column by its SQL name, a property name and the set of table names it
 * belongs to. Three subclasses fix the SQL type as TEXT, DOUBLE or INTEGER, and the table builder
 * appends that type after the column name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Categories.DB_SQLITE.DBCols
{
    public abstract class DBCol
    {
        #region Public Properties
        public readonly string Name;
        /// <summary>
        /// May be empty, as it is for the ID, AboutSubstance and Type entries in the shared list.
        /// </summary>
        public readonly string PropertyName;
        public abstract string ColType { get; }
        #endregion

        /// <summary>
        /// Holds the table names this column appears in. Duplicates passed to the constructor
        /// collapse into one, and the lookup in isContain is an exact, case-sensitive match.
        /// </summary>
        private readonly HashSet<string> _substances_types;

        #region Constructors
        public DBCol(string name, string propertyName, params string[] substances_types)
        {
            Name = name;
            PropertyName = propertyName;
            _substances_types = new HashSet<string>(substances_types);
        }
        #endregion

        #region Public methods
        public bool isContain(string substance_type) => _substances_types.Contains(substance_type);
        #endregion
    }

    public class DBColText : DBCol
    {
        public DBColText(string name, string propertyName, params string[] substances_types) : base(name, propertyName, substances_types)
        {
        }

        public override string ColType => "TEXT";
    }

    public class DBColDouble : DBCol
    {
        public DBColDouble(string name, string propertyName, params string[] substances_types) : base(name, propertyName, substances_types)
        {
        }

        public override string ColType => "DOUBLE";
    }

    public class DBColInt : DBCol
    {
        public DBColInt(string name, string propertyName, params string[] substances_types) : base(name, propertyName, substances_types)
        {
        }

        public override string ColType => "INTEGER";
    }
}
