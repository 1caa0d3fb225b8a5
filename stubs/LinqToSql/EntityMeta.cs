// Stand-in for LINQ to SQL's mapping model and change tracker (on the phone): reads [Table]/[Column] and turns column values into XML text.

using System;
using System.Collections.Generic;
using System.Data.Linq.Mapping;
using System.Globalization;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;

namespace System.Data.Linq
{
    /// <summary>The table name and [Column] properties of one entity class.</summary>
    internal sealed class EntityMeta
    {
        private static readonly Dictionary<Type, EntityMeta> Cache = new Dictionary<Type, EntityMeta>();

        private readonly Type type;

        private EntityMeta(Type type)
        {
            this.type = type;
            TableAttribute table = type.GetCustomAttribute<TableAttribute>(false);
            TableName = table != null && !string.IsNullOrEmpty(table.Name) ? table.Name : type.Name;

            List<ColumnMeta> columns = new List<ColumnMeta>();
            List<int> keys = new List<int>();
            foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                ColumnAttribute column = property.GetCustomAttribute<ColumnAttribute>(true);
                if (column == null)
                    continue;
                if (column.IsPrimaryKey)
                    keys.Add(columns.Count);
                columns.Add(new ColumnMeta(property, column));
            }
            Columns = columns.ToArray();
            KeyIndexes = keys.ToArray();
        }

        /// <summary>The table name: [Table(Name)] or the class name.</summary>
        public string TableName { get; private set; }

        /// <summary>The [Column] properties, in declaration order.</summary>
        public ColumnMeta[] Columns { get; private set; }

        /// <summary>Indexes into Columns of the primary key columns.</summary>
        public int[] KeyIndexes { get; private set; }

        /// <summary>Gets the (cached) mapping of a type.</summary>
        public static EntityMeta Get(Type type)
        {
            lock (Cache)
            {
                EntityMeta meta;
                if (!Cache.TryGetValue(type, out meta))
                {
                    meta = new EntityMeta(type);
                    Cache.Add(type, meta);
                }
                return meta;
            }
        }

        /// <summary>The entity's column values as XML text (null for a null value).</summary>
        public string[] GetValues(object entity)
        {
            string[] values = new string[Columns.Length];
            for (int i = 0; i < Columns.Length; i++)
                values[i] = Columns[i].ToText(Columns[i].Property.GetValue(entity));
            return values;
        }

        /// <summary>The primary key made from column values, or null when the class has no primary key.</summary>
        public string GetKey(string[] values)
        {
            if (KeyIndexes.Length == 0)
                return null;
            string[] parts = new string[KeyIndexes.Length];
            for (int i = 0; i < KeyIndexes.Length; i++)
                parts[i] = values[KeyIndexes[i]];
            // '\0' cannot occur in XML text, so it separates the parts unambiguously.
            return string.Join("\0", parts);
        }

        /// <summary>The primary key of a stored row.</summary>
        public string GetKey(XElement row)
        {
            return GetKey(ReadRow(row));
        }

        /// <summary>Throws InvalidOperationException if a non-nullable or key column is null.</summary>
        public void CheckNulls(string[] values)
        {
            for (int i = 0; i < Columns.Length; i++)
            {
                if (values[i] == null && (!Columns[i].CanBeNull || Columns[i].IsPrimaryKey))
                    throw new InvalidOperationException("Column '" + Columns[i].Name + "' of table '" + TableName + "' cannot be null.");
            }
        }

        /// <summary>The column values of a stored row as text (null for a missing element).</summary>
        public string[] ReadRow(XElement row)
        {
            string[] values = new string[Columns.Length];
            for (int i = 0; i < Columns.Length; i++)
            {
                XElement element = row.Element(Columns[i].ElementName);
                values[i] = element == null ? null : element.Value;
            }
            return values;
        }

        /// <summary>Builds a Row element from column values; null values are left out.</summary>
        public XElement WriteRow(string[] values)
        {
            XElement row = new XElement("Row");
            for (int i = 0; i < Columns.Length; i++)
            {
                if (values[i] != null)
                    row.Add(new XElement(Columns[i].ElementName, values[i]));
            }
            return row;
        }

        /// <summary>Makes a new entity holding the given column values.</summary>
        public object CreateEntity(string[] values)
        {
            object entity = Activator.CreateInstance(type, true);
            for (int i = 0; i < Columns.Length; i++)
                Columns[i].Property.SetValue(entity, Columns[i].FromText(values[i]));
            return entity;
        }
    }

    /// <summary>One [Column] property and how its value is written as text.</summary>
    internal sealed class ColumnMeta
    {
        private readonly Type valueType;

        public ColumnMeta(PropertyInfo property, ColumnAttribute column)
        {
            Property = property;
            Name = string.IsNullOrEmpty(column.Name) ? property.Name : column.Name;
            ElementName = XmlConvert.EncodeLocalName(Name);
            IsPrimaryKey = column.IsPrimaryKey;
            CanBeNull = column.CanBeNull;
            valueType = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            if (valueType != typeof(string) && valueType != typeof(int) && valueType != typeof(long) && valueType != typeof(bool)
                && valueType != typeof(double) && valueType != typeof(DateTime))
            {
                throw new NotSupportedException("Column type " + property.PropertyType + " of " + property.DeclaringType + "." + property.Name + " is not supported.");
            }
            if (!property.CanRead || !property.CanWrite)
                throw new NotSupportedException("Column " + property.DeclaringType + "." + property.Name + " needs a getter and a setter.");
        }

        public PropertyInfo Property { get; private set; }
        public string Name { get; private set; }
        public string ElementName { get; private set; }
        public bool IsPrimaryKey { get; private set; }
        public bool CanBeNull { get; private set; }

        /// <summary>Writes a value as invariant text; null stays null.</summary>
        public string ToText(object value)
        {
            if (value == null)
                return null;
            if (valueType == typeof(string))
                return (string)value;
            if (valueType == typeof(DateTime))
                return ((DateTime)value).ToString("o", CultureInfo.InvariantCulture);
            if (valueType == typeof(int))
                return XmlConvert.ToString((int)value);
            if (valueType == typeof(long))
                return XmlConvert.ToString((long)value);
            if (valueType == typeof(bool))
                return XmlConvert.ToString((bool)value);
            return XmlConvert.ToString((double)value);
        }

        /// <summary>Reads a value written by ToText; null stays null.</summary>
        public object FromText(string text)
        {
            if (text == null)
                return null;
            if (valueType == typeof(string))
                return text;
            if (valueType == typeof(DateTime))
                return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            if (valueType == typeof(int))
                return XmlConvert.ToInt32(text);
            if (valueType == typeof(long))
                return XmlConvert.ToInt64(text);
            if (valueType == typeof(bool))
                return XmlConvert.ToBoolean(text);
            return XmlConvert.ToDouble(text);
        }
    }

    /// <summary>What one context knows of one table: loaded rows, their snapshots, pending inserts and deletes.</summary>
    internal sealed class TableData
    {
        public TableData(EntityMeta meta)
        {
            Meta = meta;
            Rows = new List<object>();
            Snapshots = new Dictionary<object, string[]>(ReferenceEqualityComparer.Instance);
            Inserts = new List<object>();
            Deletes = new List<object>();
        }

        public EntityMeta Meta { get; private set; }

        /// <summary>Tracked entities, in file order, then inserted ones.</summary>
        public List<object> Rows { get; private set; }

        /// <summary>Column values of each tracked entity at load or last submit.</summary>
        public Dictionary<object, string[]> Snapshots { get; private set; }

        public List<object> Inserts { get; private set; }
        public List<object> Deletes { get; private set; }
    }
}
