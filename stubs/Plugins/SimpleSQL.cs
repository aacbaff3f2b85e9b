// Stands in for SimpleSQL (a Unity SQLite plug-in): SimpleSQLManager, SimpleDataTable/SimpleDataRow and the
// column attributes of the game's row classes. Real SQLite, handed on to the NuGet package sqlite-net-pcl.
// sqlite-net only knows its own attribute types (by exact type), so the table schema (primary key,
// NOT NULL, DEFAULT, AUTOINCREMENT), Insert and UpdateTable are built here from SimpleSQL's attributes;
// sqlite-net does the connection, parameter binding and Query<T> column-to-property mapping.
// The database file is <Application.persistentDataPath>/<name>.db, name = workingName, else the
// databaseFile asset's name, else "SimpleSQL". A new file starts from databaseFile's bytes if one is
// given, else empty. DateTime columns hold ticks. Double-quoted string literals are accepted, as the game
// writes some ("SET x = \"0\"").
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using SQLite;
using UnityEngine;

namespace SimpleSQL
{
    [AttributeUsage(AttributeTargets.Property)]
    public class PrimaryKeyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Property)]
    public class AutoIncrementAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Property)]
    public class NotNullAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Property)]
    public class IgnoreAttribute : Attribute { }

    /// <summary>The column's DEFAULT value in CREATE TABLE.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DefaultAttribute : Attribute
    {
        public object Value { get; }
        public DefaultAttribute(object value) { Value = value; }
    }

    public class SimpleDataRow
    {
        private readonly SimpleDataTable table;
        private readonly object[] values;
        internal SimpleDataRow(SimpleDataTable table, object[] values) { this.table = table; this.values = values; }
        public object this[int index] => values[index];
        public object this[string columnName]
        {
            get
            {
                int i = table.ColumnIndex(columnName);
                if (i < 0) throw new ArgumentException("No column \"" + columnName + "\"");
                return values[i];
            }
        }
    }

    public class SimpleDataTable
    {
        internal readonly List<string> columnNames = new List<string>();
        public List<SimpleDataRow> rows = new List<SimpleDataRow>();
        internal int ColumnIndex(string name)
        {
            int i = columnNames.IndexOf(name);
            return i >= 0 ? i : columnNames.FindIndex(c => string.Equals(c, name, StringComparison.OrdinalIgnoreCase));
        }
    }

    public class SimpleSQLManager : MonoBehaviour
    {
        /// <summary>The database the working file starts from (its bytes), if the file doesn't exist yet.</summary>
        public TextAsset databaseFile;
        /// <summary>File name (without extension) of the working database; empty = databaseFile's name.</summary>
        public string workingName = "";

        private SQLiteConnection conn;
        private readonly object sync = new object();

        public string DatabasePath
        {
            get
            {
                string name = !string.IsNullOrEmpty(workingName) ? workingName
                    : (databaseFile != null && !string.IsNullOrEmpty(databaseFile.name) ? databaseFile.name : "SimpleSQL");
                string dir = Application.persistentDataPath;
                if (string.IsNullOrEmpty(dir)) dir = Directory.GetCurrentDirectory();
                return Path.Combine(dir, name + ".db");
            }
        }

        private SQLiteConnection Conn
        {
            get
            {
                if (conn != null) return conn;
                string path = DatabasePath;
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                if (!File.Exists(path))
                    File.WriteAllBytes(path, databaseFile != null ? (databaseFile.bytes ?? new byte[0]) : new byte[0]);
                conn = new SQLiteConnection(path, storeDateTimeAsTicks: true);
                SQLitePCL.raw.sqlite3_db_config(conn.Handle, 1013 /* DQS_DML */, 1, out _);
                SQLitePCL.raw.sqlite3_db_config(conn.Handle, 1014 /* DQS_DDL */, 1, out _);
                return conn;
            }
        }

        public void Close()
        {
            lock (sync) { conn?.Close(); conn = null; }
        }

        private void OnDestroy() => Close();

        public int Execute(string query, params object[] args)
        {
            lock (sync) return Conn.Execute(query, args ?? new object[0]);
        }

        public List<T> Query<T>(string query, params object[] args) where T : new()
        {
            lock (sync) return Conn.Query<T>(query, args ?? new object[0]);
        }

        /// <summary>Rows with their values by column position and name (long, double, string, byte[] or null).</summary>
        public SimpleDataTable QueryGeneric(string query, params object[] args)
        {
            lock (sync)
            {
                var db = Conn;
                var table = new SimpleDataTable();
                var stmt = SQLite3.Prepare2(db.Handle, query);
                try
                {
                    for (int i = 0; args != null && i < args.Length; i++) BindRaw(stmt, i + 1, args[i]);
                    int n = SQLite3.ColumnCount(stmt);
                    for (int c = 0; c < n; c++) table.columnNames.Add(SQLite3.ColumnName16(stmt, c));
                    while (true)
                    {
                        var r = SQLite3.Step(stmt);
                        if (r == SQLite3.Result.Done) break;
                        if (r != SQLite3.Result.Row) throw SQLiteException.New(r, SQLite3.GetErrmsg(db.Handle));
                        var values = new object[n];
                        for (int c = 0; c < n; c++)
                        {
                            switch (SQLite3.ColumnType(stmt, c))
                            {
                                case SQLite3.ColType.Integer: values[c] = SQLite3.ColumnInt64(stmt, c); break;
                                case SQLite3.ColType.Float: values[c] = SQLite3.ColumnDouble(stmt, c); break;
                                case SQLite3.ColType.Text: values[c] = SQLite3.ColumnString(stmt, c); break;
                                case SQLite3.ColType.Blob: values[c] = SQLite3.ColumnByteArray(stmt, c); break;
                                default: values[c] = null; break;
                            }
                        }
                        table.rows.Add(new SimpleDataRow(table, values));
                    }
                }
                finally { SQLite3.Finalize(stmt); }
                return table;
            }
        }

        private static void BindRaw(SQLitePCL.sqlite3_stmt stmt, int index, object v)
        {
            switch (v)
            {
                case null: SQLite3.BindNull(stmt, index); break;
                case bool b: SQLite3.BindInt(stmt, index, b ? 1 : 0); break;
                case int or long or short or byte or sbyte or ushort or uint or Enum: SQLite3.BindInt64(stmt, index, Convert.ToInt64(v)); break;
                case float or double or decimal: SQLite3.BindDouble(stmt, index, Convert.ToDouble(v, CultureInfo.InvariantCulture)); break;
                case DateTime d: SQLite3.BindInt64(stmt, index, d.Ticks); break;
                case byte[] bytes: SQLite3.BindBlob(stmt, index, bytes, bytes.Length, new IntPtr(-1)); break;
                default: SQLite3.BindText(stmt, index, Convert.ToString(v, CultureInfo.InvariantCulture), -1, new IntPtr(-1)); break;
            }
        }

        // ---- schema and row mapping from SimpleSQL's attributes ----

        private sealed class Col
        {
            public PropertyInfo Prop;
            public string Name;
            public bool PK, AutoInc, NotNull;
            public DefaultAttribute Default;
        }

        private static readonly Dictionary<Type, Col[]> colCache = new Dictionary<Type, Col[]>();

        private static Col[] Columns(Type t)
        {
            lock (colCache)
            {
                if (colCache.TryGetValue(t, out var cols)) return cols;
                cols = t.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0
                                && p.GetCustomAttribute<IgnoreAttribute>() == null
                                && p.GetCustomAttribute<SQLite.IgnoreAttribute>() == null)
                    .Select(p => new Col
                    {
                        Prop = p,
                        Name = p.Name,
                        PK = p.GetCustomAttribute<PrimaryKeyAttribute>() != null || Orm.IsPK(p),
                        AutoInc = p.GetCustomAttribute<AutoIncrementAttribute>() != null || Orm.IsAutoInc(p),
                        NotNull = p.GetCustomAttribute<NotNullAttribute>() != null || Orm.IsMarkedNotNull(p),
                        Default = p.GetCustomAttribute<DefaultAttribute>(),
                    }).ToArray();
                colCache[t] = cols;
                return cols;
            }
        }

        private static string Q(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";

        private static string SqlType(Type t)
        {
            t = Nullable.GetUnderlyingType(t) ?? t;
            if (t == typeof(bool) || t == typeof(byte) || t == typeof(sbyte) || t == typeof(short) || t == typeof(ushort)
                || t == typeof(int) || t == typeof(uint) || t == typeof(long) || t == typeof(ulong) || t.IsEnum)
                return t == typeof(long) || t == typeof(ulong) || t == typeof(uint) ? "bigint" : "integer";
            if (t == typeof(float) || t == typeof(double) || t == typeof(decimal)) return "float";
            if (t == typeof(DateTime) || t == typeof(TimeSpan) || t == typeof(DateTimeOffset)) return "bigint";
            if (t == typeof(byte[])) return "blob";
            return "varchar";
        }

        private static string Literal(object v)
        {
            switch (v)
            {
                case null: return "NULL";
                case bool b: return b ? "1" : "0";
                case string s: return "'" + s.Replace("'", "''") + "'";
                case DateTime d: return d.Ticks.ToString(CultureInfo.InvariantCulture);
                case Enum e: return Convert.ToInt64(e).ToString(CultureInfo.InvariantCulture);
                case IFormattable f: return f.ToString(null, CultureInfo.InvariantCulture);
                default: return "'" + v.ToString().Replace("'", "''") + "'";
            }
        }

        private static string Decl(Col c, bool forAlter)
        {
            var sb = new StringBuilder(Q(c.Name)).Append(' ').Append(SqlType(c.Prop.PropertyType));
            if (c.PK && !forAlter) sb.Append(" primary key");
            if (c.AutoInc && !forAlter) sb.Append(" autoincrement");
            if (c.NotNull) sb.Append(" not null");
            if (c.Default != null) sb.Append(" default (").Append(Literal(c.Default.Value)).Append(')');
            else if (forAlter && c.NotNull)
            {
                Type t = c.Prop.PropertyType;
                sb.Append(" default (").Append(Literal(t.IsValueType ? Activator.CreateInstance(t) : (object)"")).Append(')');
            }
            return sb.ToString();
        }

        /// <summary>Creates the table of T if it doesn't exist; adds the columns an existing one lacks.</summary>
        public int CreateTable<T>()
        {
            lock (sync)
            {
                var db = Conn;
                Type t = typeof(T);
                string table = t.Name;
                Col[] cols = Columns(t);
                var existing = db.GetTableInfo(table);
                if (existing.Count == 0)
                {
                    var pks = cols.Where(c => c.PK).ToList();
                    string body = string.Join(", ", cols.Select(c => pks.Count > 1 && c.PK ? Decl(new Col { Prop = c.Prop, Name = c.Name, NotNull = c.NotNull, Default = c.Default }, false) : Decl(c, false)));
                    if (pks.Count > 1) body += ", primary key (" + string.Join(", ", pks.Select(c => Q(c.Name))) + ")";
                    return db.Execute("create table if not exists " + Q(table) + " (" + body + ")");
                }
                int added = 0;
                foreach (var c in cols)
                {
                    if (existing.Any(e => string.Equals(e.Name, c.Name, StringComparison.OrdinalIgnoreCase))) continue;
                    db.Execute("alter table " + Q(table) + " add column " + Decl(c, true));
                    added++;
                }
                return added;
            }
        }

        /// <summary>Inserts obj into the table named after its class; an AutoIncrement key gets the new row id.</summary>
        public int Insert(object obj)
        {
            if (obj == null) return 0;
            lock (sync) return InsertOne(Conn, obj);
        }

        private static int InsertOne(SQLiteConnection db, object obj)
        {
            Type t = obj.GetType();
            Col[] cols = Columns(t).Where(c => !c.AutoInc).ToArray();
            string sql = cols.Length == 0
                ? "insert into " + Q(t.Name) + " default values"
                : "insert into " + Q(t.Name) + " (" + string.Join(", ", cols.Select(c => Q(c.Name))) + ") values ("
                  + string.Join(", ", cols.Select(_ => "?")) + ")";
            int n = db.Execute(sql, cols.Select(c => c.Prop.GetValue(obj)).ToArray());
            var auto = Columns(t).FirstOrDefault(c => c.AutoInc);
            if (auto != null)
                auto.Prop.SetValue(obj, Convert.ChangeType(SQLite3.LastInsertRowid(db.Handle), Nullable.GetUnderlyingType(auto.Prop.PropertyType) ?? auto.Prop.PropertyType, CultureInfo.InvariantCulture));
            return n;
        }

        /// <summary>Inserts every object in one transaction; returns the number inserted.</summary>
        public int InsertAll(IEnumerable objects)
        {
            if (objects == null) return 0;
            lock (sync)
            {
                var db = Conn;
                int n = 0;
                db.RunInTransaction(() => { foreach (var o in objects) if (o != null) n += InsertOne(db, o); });
                return n;
            }
        }

        /// <summary>Updates the row whose primary key matches obj's; returns the number of rows changed.</summary>
        public int UpdateTable(object obj)
        {
            if (obj == null) return 0;
            Type t = obj.GetType();
            Col[] cols = Columns(t);
            var pks = cols.Where(c => c.PK).ToArray();
            if (pks.Length == 0) throw new NotSupportedException("Cannot update " + t.Name + ": it has no PrimaryKey");
            var sets = cols.Where(c => !c.PK).ToArray();
            if (sets.Length == 0) return 0;
            string sql = "update " + Q(t.Name) + " set " + string.Join(", ", sets.Select(c => Q(c.Name) + " = ?"))
                         + " where " + string.Join(" and ", pks.Select(c => Q(c.Name) + " = ?"));
            var args = sets.Concat(pks).Select(c => c.Prop.GetValue(obj)).ToArray();
            lock (sync) return Conn.Execute(sql, args);
        }
    }
}
