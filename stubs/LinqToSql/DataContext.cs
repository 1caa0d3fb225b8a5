// Stand-in for System.Data.Linq (LINQ to SQL on the phone): rows kept in an XML file in the isolated store.

using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Xml.Linq;

namespace System.Data.Linq
{
    /// <summary>A unit of work over one database file: loads tables, tracks their entities and writes changes back.</summary>
    public class DataContext : IDisposable
    {
        /// <summary>Guards every read and write of any database file, across all contexts and threads.</summary>
        private static readonly object FileLock = new object();

        private readonly string path;
        private readonly Dictionary<Type, object> tables = new Dictionary<Type, object>();
        private readonly List<TableData> tableData = new List<TableData>();
        private bool disposed;

        /// <summary>Opens a context on "Data Source='isostore:/folder/file.sdf'" or on "isostore:/folder/file.sdf".</summary>
        public DataContext(string fileOrConnection)
        {
            path = ParseStorePath(fileOrConnection);
        }

        /// <summary>Gets the table of TEntity; every call on one context returns the same instance.</summary>
        public Table<TEntity> GetTable<TEntity>() where TEntity : class
        {
            CheckNotDisposed();
            object table;
            if (tables.TryGetValue(typeof(TEntity), out table))
                return (Table<TEntity>)table;

            TableData data = new TableData(EntityMeta.Get(typeof(TEntity)));
            lock (FileLock)
            {
                // A missing file reads as an empty database; SubmitChanges then throws.
                XDocument document = ReadDocument(false);
                XElement element = document == null ? null : FindTable(document, data.Meta.TableName, false);
                if (element != null)
                {
                    foreach (XElement row in element.Elements("Row"))
                    {
                        string[] values = data.Meta.ReadRow(row);
                        object entity = data.Meta.CreateEntity(values);
                        data.Rows.Add(entity);
                        data.Snapshots[entity] = data.Meta.GetValues(entity);
                    }
                }
            }

            Table<TEntity> result = new Table<TEntity>(this, data);
            tables.Add(typeof(TEntity), result);
            tableData.Add(data);
            return result;
        }

        /// <summary>Whether the database file exists.</summary>
        public bool DatabaseExists()
        {
            CheckNotDisposed();
            lock (FileLock)
            {
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                    return store.FileExists(path);
            }
        }

        /// <summary>Writes an empty database file, creating its folder; throws InvalidOperationException if it exists.</summary>
        public void CreateDatabase()
        {
            CheckNotDisposed();
            lock (FileLock)
            {
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (store.FileExists(path))
                        throw new InvalidOperationException("Database '" + path + "' already exists.");
                    int slash = path.LastIndexOf('/');
                    if (slash > 0)
                        store.CreateDirectory(path.Substring(0, slash));
                }
                WriteDocument(new XDocument(new XElement("Database")));
            }
        }

        /// <summary>Writes changed, deleted and inserted entities to the file in one go; on error nothing is written.</summary>
        public void SubmitChanges()
        {
            CheckNotDisposed();
            lock (FileLock)
            {
                XDocument document = ReadDocument(true);
                foreach (TableData data in tableData)
                    ApplyChanges(document, data);
                WriteDocument(document);

                foreach (TableData data in tableData)
                {
                    foreach (object entity in data.Deletes)
                    {
                        RemoveReference(data.Rows, entity);
                        data.Snapshots.Remove(entity);
                    }
                    foreach (object entity in data.Inserts)
                        data.Rows.Add(entity);
                    foreach (object entity in data.Rows)
                        data.Snapshots[entity] = data.Meta.GetValues(entity);
                    data.Inserts.Clear();
                    data.Deletes.Clear();
                }
            }
        }

        /// <summary>Drops pending changes; the context cannot be used afterwards.</summary>
        public void Dispose()
        {
            disposed = true;
            tables.Clear();
            tableData.Clear();
        }

        internal void CheckNotDisposed()
        {
            if (disposed)
                throw new ObjectDisposedException(GetType().Name);
        }

        internal static int IndexOfReference(List<object> list, object entity)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (ReferenceEquals(list[i], entity))
                    return i;
            }
            return -1;
        }

        internal static bool RemoveReference(List<object> list, object entity)
        {
            int index = IndexOfReference(list, entity);
            if (index >= 0)
                list.RemoveAt(index);
            return index >= 0;
        }

        /// <summary>Applies one table's updates, deletes and inserts to the document, checking keys and nulls.</summary>
        private static void ApplyChanges(XDocument document, TableData data)
        {
            EntityMeta meta = data.Meta;
            bool hasKey = meta.KeyIndexes.Length > 0;
            XElement table = FindTable(document, meta.TableName, true);
            Dictionary<string, XElement> rowsByKey = new Dictionary<string, XElement>();
            if (hasKey)
            {
                foreach (XElement row in table.Elements("Row"))
                    rowsByKey[meta.GetKey(row)] = row;
            }

            // Updates: loaded entities whose values differ from their snapshot replace their row.
            foreach (object entity in data.Rows)
            {
                if (IndexOfReference(data.Deletes, entity) >= 0)
                    continue;
                string[] snapshot = data.Snapshots[entity];
                string[] values = meta.GetValues(entity);
                if (values.SequenceEqual(snapshot))
                    continue;
                if (!hasKey)
                    throw new InvalidOperationException("Table '" + meta.TableName + "' has no primary key, so its rows cannot be updated.");
                meta.CheckNulls(values);
                string key = meta.GetKey(snapshot);
                if (meta.GetKey(values) != key)
                    throw new InvalidOperationException("The primary key of a loaded entity cannot be changed.");
                XElement old;
                // A row deleted meanwhile by another context stays deleted.
                if (rowsByKey.TryGetValue(key, out old))
                {
                    XElement replacement = meta.WriteRow(values);
                    old.ReplaceWith(replacement);
                    rowsByKey[key] = replacement;
                }
            }

            // Deletes, by primary key (the loaded key for tracked entities).
            foreach (object entity in data.Deletes)
            {
                if (!hasKey)
                    throw new InvalidOperationException("Table '" + meta.TableName + "' has no primary key, so its rows cannot be deleted.");
                string[] snapshot;
                string key = meta.GetKey(data.Snapshots.TryGetValue(entity, out snapshot) ? snapshot : meta.GetValues(entity));
                XElement row;
                if (rowsByKey.TryGetValue(key, out row))
                {
                    row.Remove();
                    rowsByKey.Remove(key);
                }
            }

            // Inserts: a key already in the file (after the deletes) or used twice is a duplicate.
            foreach (object entity in data.Inserts)
            {
                string[] values = meta.GetValues(entity);
                meta.CheckNulls(values);
                if (hasKey)
                {
                    string key = meta.GetKey(values);
                    if (rowsByKey.ContainsKey(key))
                        throw new DuplicateKeyException(entity);
                    XElement row = meta.WriteRow(values);
                    table.Add(row);
                    rowsByKey.Add(key, row);
                }
                else
                {
                    table.Add(meta.WriteRow(values));
                }
            }
        }

        private static XElement FindTable(XDocument document, string name, bool create)
        {
            foreach (XElement table in document.Root.Elements("Table"))
            {
                if ((string)table.Attribute("Name") == name)
                    return table;
            }
            if (!create)
                return null;
            XElement added = new XElement("Table", new XAttribute("Name", name));
            document.Root.Add(added);
            return added;
        }

        /// <summary>Reads the database file; when it is missing, throws or returns null. Call under FileLock.</summary>
        private XDocument ReadDocument(bool mustExist)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(path))
                {
                    if (mustExist)
                        throw new InvalidOperationException("Database '" + path + "' does not exist.");
                    return null;
                }
                using (IsolatedStorageFileStream stream = store.OpenFile(path, FileMode.Open, FileAccess.Read))
                    return XDocument.Load(stream);
            }
        }

        /// <summary>Writes the database file, replacing it. Call under FileLock.</summary>
        private void WriteDocument(XDocument document)
        {
            // Serialized first, so a failure cannot leave a half-written file.
            MemoryStream buffer = new MemoryStream();
            document.Save(buffer);
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (IsolatedStorageFileStream stream = store.OpenFile(path, FileMode.Create, FileAccess.Write))
                buffer.WriteTo(stream);
        }

        /// <summary>Turns "Data Source='isostore:/Datas/db.sdf'" (or a bare "isostore:/Datas/db.sdf") into "Datas/db.sdf".</summary>
        private static string ParseStorePath(string fileOrConnection)
        {
            if (fileOrConnection == null)
                throw new ArgumentNullException("fileOrConnection");
            string file = fileOrConnection.Trim();
            foreach (string part in fileOrConnection.Split(';'))
            {
                int equals = part.IndexOf('=');
                if (equals > 0 && string.Equals(part.Substring(0, equals).Trim(), "Data Source", StringComparison.OrdinalIgnoreCase))
                {
                    file = part.Substring(equals + 1).Trim();
                    break;
                }
            }
            file = file.Trim('\'', '"').Trim();
            const string Prefix = "isostore:";
            if (file.StartsWith(Prefix, StringComparison.OrdinalIgnoreCase))
                file = file.Substring(Prefix.Length);
            file = file.Replace('\\', '/').TrimStart('/');
            if (file.Length == 0)
                throw new ArgumentException("No database file in '" + fileOrConnection + "'.", "fileOrConnection");
            return file;
        }
    }
}
