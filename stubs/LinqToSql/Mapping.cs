// Stand-in for System.Data.Linq.Mapping (LINQ to SQL on the phone): the attributes that map a class to a table.
using System;

namespace System.Data.Linq.Mapping
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class TableAttribute : Attribute
    {
        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ColumnAttribute : Attribute
    {
        public ColumnAttribute() { CanBeNull = true; }

        public bool IsPrimaryKey { get; set; }
        public bool CanBeNull { get; set; }
    }
}
