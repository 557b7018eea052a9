// Stand-in for the SQLiteNetExtensions package (SQLiteNetExtensions.Attributes): relationship
// attributes over sqlite-net. A relationship property is not a column, so they derive from Ignore.
using System;
using SQLite;

namespace SQLiteNetExtensions.Attributes
{
    [Flags]
    public enum CascadeOperation
    {
        CascadeRead = 1,
        CascadeInsert = 2,
        All = CascadeRead | CascadeInsert
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ForeignKeyAttribute : IndexedAttribute
    {
        public ForeignKeyAttribute(Type foreignType)
        {
            ForeignType = foreignType;
        }

        public Type ForeignType { get; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public abstract class RelationshipAttribute : IgnoreAttribute
    {
        public CascadeOperation CascadeOperations { get; set; }
    }

    public class ManyToOneAttribute : RelationshipAttribute
    {
    }

    public class OneToManyAttribute : RelationshipAttribute
    {
    }
}
