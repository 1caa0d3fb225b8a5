// Stand-in for System.Data.Linq (LINQ to SQL on the phone): the rows of each [Table] class kept in an
// XML file of the isolated store, queried with LINQ to Objects over the rows a context loaded.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Linq.Mapping;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace System.Data.Linq
{
    public class DuplicateKeyException : InvalidOperationException
    {
        public DuplicateKeyException(object duplicate) : base("Cannot add an entity with a key that is already in use.") { Object = duplicate; }

        public object Object { get; private set; }
    }

    internal interface ITable
    {
        /// <summary>Writes this context's changes into the database document.</summary>
        void Apply(XElement database);

        /// <summary>After the document is saved: the changes become the loaded rows.</summary>
        void Accept();
    }

    public class DataContext : IDisposable
    {
        /// <summary>Guards every read and write of the file, from the UI thread and the pool's.</summary>
        private static readonly object FileLock = new object();
        private readonly string path;
        private readonly Dictionary<Type, ITable> tables = new Dictionary<Type, ITable>();

        /// <summary>"Data Source='Isostore:/Datas/database.sdf'" names the store file Datas/database.sdf.</summary>
        public DataContext(string fileOrConnection)
        {
            path = Regex.Match(fileOrConnection, @"isostore:/?([^';]+)", RegexOptions.IgnoreCase).Groups[1].Value;
        }

        /// <summary>
        /// The file is read once, on the first call for a type, and that table's loaded rows are
        /// kept for the context's life. A later SubmitChanges from another context is not seen
        /// through this table. The real LINQ to SQL queries the database again each time a query
        /// runs.
        /// </summary>
        public Table<TEntity> GetTable<TEntity>() where TEntity : class
        {
            ITable table;
            if (!tables.TryGetValue(typeof(TEntity), out table))
                lock (FileLock)
                    tables[typeof(TEntity)] = table = new Table<TEntity>(Read());
            return (Table<TEntity>)table;
        }

        public bool DatabaseExists()
        {
            lock (FileLock)
                using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                    return store.FileExists(path);
        }

        /// <summary>
        /// An existing file is replaced by an empty Database element here, so every stored row is
        /// lost. The real CreateDatabase fails when the database already exists.
        /// </summary>
        public void CreateDatabase()
        {
            lock (FileLock)
            {
                using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                    store.CreateDirectory(Path.GetDirectoryName(path));
                Write(new XElement("Database"));
            }
        }

        /// <summary>Writes the changed, deleted and inserted rows; on an error nothing is written.</summary>
        public void SubmitChanges()
        {
            lock (FileLock)
            {
                XElement database = Read();
                if (database == null) throw new InvalidOperationException("The database " + path + " doesn't exist.");
                foreach (ITable table in tables.Values) table.Apply(database);
                Write(database);
                foreach (ITable table in tables.Values) table.Accept();
            }
        }

        /// <summary>
        /// Dispose does nothing in this stub, while the real DataContext releases its connection;
        /// rows already loaded stay usable after it.
        /// </summary>
        public void Dispose() { }

        private XElement Read()
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(path)) return null;
                using (var stream = store.OpenFile(path, FileMode.Open, FileAccess.Read))
                    return XElement.Load(stream);
            }
        }

        private void Write(XElement database)
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var stream = store.OpenFile(path, FileMode.Create, FileAccess.Write))
                database.Save(stream);
        }
    }

    public sealed class Table<TEntity> : IQueryable<TEntity>, ITable where TEntity : class
    {
        /// <summary>
        /// Only public properties marked [Column] are mapped, and exactly one of them must be the
        /// key, or the first use of the type throws. LINQ to SQL also maps fields and non-public
        /// members, and it accepts keys of several columns.
        /// </summary>
        private static readonly PropertyInfo[] Columns = typeof(TEntity).GetProperties().Where(p => p.IsDefined(typeof(ColumnAttribute))).ToArray();
        private static readonly PropertyInfo Key = Columns.Single(p => p.GetCustomAttribute<ColumnAttribute>().IsPrimaryKey);
        /// <summary>
        /// A [Table] without a Name gives a null name in this stub, unlike LINQ to SQL, which then
        /// uses the class name.
        /// </summary>
        private static readonly string Name = typeof(TEntity).GetCustomAttribute<TableAttribute>().Name;

        private readonly List<TEntity> rows = new List<TEntity>();
        private readonly Dictionary<TEntity, XElement> loaded = new Dictionary<TEntity, XElement>(ReferenceEqualityComparer.Instance);
        private readonly List<TEntity> inserts = new List<TEntity>();
        private readonly List<TEntity> deletes = new List<TEntity>();
        private readonly IQueryable<TEntity> query;

        internal Table(XElement database)
        {
            XElement table = database == null ? null : TableOf(database);
            if (table != null)
                foreach (XElement row in table.Elements("Row"))
                {
                    var entity = (TEntity)Activator.CreateInstance(typeof(TEntity));
                    foreach (PropertyInfo column in Columns)
                    {
                        XElement value = row.Element(column.Name);
                        Type type = Nullable.GetUnderlyingType(column.PropertyType) ?? column.PropertyType;
                        if (value != null)
                            column.SetValue(entity, type == typeof(DateTime) ? DateTime.Parse(value.Value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind)
                                : Convert.ChangeType(value.Value, type, CultureInfo.InvariantCulture));
                    }
                    rows.Add(entity);
                    loaded[entity] = row;
                }
            query = rows.AsQueryable();
        }

        public void InsertOnSubmit(TEntity entity) { inserts.Add(entity); }

        public void DeleteOnSubmit(TEntity entity) { deletes.Add(entity); }

        private XElement TableOf(XElement database)
        {
            return database.Elements("Table").FirstOrDefault(t => (string)t.Attribute("Name") == Name);
        }

        /// <summary>The row of an entity; a null column that can't be null is refused.</summary>
        private static XElement RowOf(TEntity entity)
        {
            var row = new XElement("Row");
            foreach (PropertyInfo column in Columns)
            {
                object value = column.GetValue(entity);
                if (value == null && (column == Key || !column.GetCustomAttribute<ColumnAttribute>().CanBeNull))
                    throw new InvalidOperationException("The column " + column.Name + " can't be null.");
                if (value != null)
                    row.Add(new XElement(column.Name, value is DateTime ? ((DateTime)value).ToString("o", CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture)));
            }
            return row;
        }

        void ITable.Apply(XElement database)
        {
            XElement table = TableOf(database);
            if (table == null) database.Add(table = new XElement("Table", new XAttribute("Name", Name)));
            Func<object, XElement> stored = key => table.Elements("Row").FirstOrDefault(r => (string)r.Element(Key.Name) == Convert.ToString(key, CultureInfo.InvariantCulture));
            foreach (TEntity entity in rows.Except(deletes))
            {
                XElement row = RowOf(entity);
                // A changed row whose key is no longer in the file is skipped without an error.
                // The real SubmitChanges throws a ChangeConflictException when an update finds no
                // row.
                if (!XNode.DeepEquals(row, loaded[entity]) && stored(Key.GetValue(entity)) != null)
                    stored(Key.GetValue(entity)).ReplaceWith(row);
            }
            foreach (TEntity entity in deletes)
                if (stored(Key.GetValue(entity)) != null)
                    stored(Key.GetValue(entity)).Remove();
            foreach (TEntity entity in inserts)
            {
                if (stored(Key.GetValue(entity)) != null) throw new DuplicateKeyException(entity);
                table.Add(RowOf(entity));
            }
        }

        void ITable.Accept()
        {
            rows.RemoveAll(deletes.Contains);
            rows.AddRange(inserts);
            loaded.Clear();
            foreach (TEntity entity in rows) loaded[entity] = RowOf(entity);
            inserts.Clear();
            deletes.Clear();
        }

        public IEnumerator<TEntity> GetEnumerator() { return rows.ToList().GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        public Type ElementType { get { return typeof(TEntity); } }

        public Expression Expression { get { return query.Expression; } }

        public IQueryProvider Provider { get { return query.Provider; } }
    }
}
