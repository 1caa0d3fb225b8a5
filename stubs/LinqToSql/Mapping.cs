// Stand-in for System.Data.Linq.Mapping (LINQ to SQL on the phone): the attributes that map a class to a table.

using System;

namespace System.Data.Linq.Mapping
{
    /// <summary>Marks a class as a table; Name defaults to the class name.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class TableAttribute : Attribute
    {
        /// <summary>The table name, or null for the class name.</summary>
        public string Name { get; set; }
    }

    /// <summary>Marks a property as a column; Name defaults to the property name.</summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class ColumnAttribute : Attribute
    {
        /// <summary>Creates a column attribute; CanBeNull defaults to true, as in LINQ to SQL.</summary>
        public ColumnAttribute()
        {
            CanBeNull = true;
        }

        /// <summary>The column name, or null for the property name.</summary>
        public string Name { get; set; }

        /// <summary>Whether the column is (part of) the primary key.</summary>
        public bool IsPrimaryKey { get; set; }

        /// <summary>Whether the column may hold null.</summary>
        public bool CanBeNull { get; set; }
    }
}
