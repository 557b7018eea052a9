// Stand-in for the SQLiteNetExtensions package (SQLiteNetExtensions.Extensions): loads and saves
// the objects that the relationship attributes name, by reflection over sqlite-net.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace SQLiteNetExtensions.Extensions
{
    public static class ReadOperations
    {
        public static List<T> GetAllWithChildren<T>(this SQLiteConnection conn, Expression<Func<T, bool>> filter = null, bool recursive = false) where T : new()
        {
            var query = conn.Table<T>();
            if (filter != null)
                query = query.Where(filter);

            var loaded = new Dictionary<Tuple<Type, object>, object>();
            var list = query.ToList();
            foreach (var element in list)
                Remember(conn, loaded, element);
            foreach (var element in list)
                LoadChildren(conn, element, recursive, loaded);
            return list;
        }

        static object Remember(SQLiteConnection conn, Dictionary<Tuple<Type, object>, object> loaded, object element)
        {
            var key = Tuple.Create(element.GetType(), Relations.PrimaryKey(conn, element.GetType()).GetValue(element));
            if (loaded.TryGetValue(key, out var known))
                return known;
            loaded[key] = element;
            return element;
        }

        static void LoadChildren(SQLiteConnection conn, object element, bool recursive, Dictionary<Tuple<Type, object>, object> loaded)
        {
            var type = element.GetType();
            foreach (var property in type.GetRuntimeProperties())
            {
                var relation = property.GetCustomAttribute<RelationshipAttribute>(true);
                if (relation == null)
                    continue;
                bool deeper = recursive && relation.CascadeOperations.HasFlag(CascadeOperation.CascadeRead);

                // Any relation other than many-to-one falls to the list branch below, while
                // SQLiteNetExtensions also handles one-to-one, many-to-many and text-blob
                // relations, which this stub does not.
                if (relation is ManyToOneAttribute)
                {
                    var key = Relations.ForeignKey(type, property.PropertyType)?.GetValue(element);
                    object related = null;
                    if (key != null && !Equals(key, 0))
                    {
                        if (!loaded.TryGetValue(Tuple.Create(property.PropertyType, key), out related))
                        {
                            related = conn.Find(key, conn.GetMapping(property.PropertyType));
                            if (related != null)
                            {
                                Remember(conn, loaded, related);
                                if (deeper)
                                    LoadChildren(conn, related, true, loaded);
                            }
                        }
                    }
                    property.SetValue(element, related);
                }
                else
                {
                    var childType = property.PropertyType.GetGenericArguments()[0];
                    var inverse = Relations.ForeignKey(childType, type);
                    var id = Relations.PrimaryKey(conn, type).GetValue(element);
                    var children = (IList)Activator.CreateInstance(property.PropertyType);
                    if (inverse != null && id != null)
                    {
                        var mapping = conn.GetMapping(childType);
                        var rows = conn.Query(mapping, $"select * from \"{mapping.TableName}\" where \"{inverse.Name}\" = ?", id);
                        foreach (var row in rows)
                        {
                            var child = Remember(conn, loaded, row);
                            if (deeper && ReferenceEquals(child, row))
                                LoadChildren(conn, child, true, loaded);
                            children.Add(child);
                        }
                    }
                    property.SetValue(element, children);
                }
            }
        }
    }

    public static class WriteOperations
    {
        /// <summary>
        /// The library's method also takes a recursive flag that writes related objects; this stub
        /// has no such flag and never writes them.
        /// </summary>
        public static void InsertOrReplaceWithChildren(this SQLiteConnection conn, object element)
        {
            Save(conn, element);
        }

        public static void InsertOrReplaceAllWithChildren(this SQLiteConnection conn, IEnumerable elements)
        {
            foreach (var element in elements)
                Save(conn, element);
        }

        /// <summary>
        /// Foreign keys follow the related objects; children of a one-to-many get the parent's
        /// key. Related objects are not written themselves.
        /// </summary>
        static void Save(SQLiteConnection conn, object element)
        {
            if (element == null)
                return;

            var type = element.GetType();
            var relations = type.GetRuntimeProperties()
                .Select(p => new { Property = p, Relation = p.GetCustomAttribute<RelationshipAttribute>(true) })
                .Where(x => x.Relation != null).ToList();

            foreach (var r in relations.Where(x => x.Relation is ManyToOneAttribute))
            {
                var related = r.Property.GetValue(element);
                var foreignKey = Relations.ForeignKey(type, r.Property.PropertyType);
                if (foreignKey != null)
                {
                    var key = related == null ? null : Relations.PrimaryKey(conn, related.GetType()).GetValue(related);
                    foreignKey.SetValue(element, key == null ? Activator.CreateInstance(foreignKey.PropertyType) : Convert.ChangeType(key, Nullable.GetUnderlyingType(foreignKey.PropertyType) ?? foreignKey.PropertyType));
                }
            }

            conn.InsertOrReplace(element);
            var id = Relations.PrimaryKey(conn, type).GetValue(element);

            foreach (var r in relations.Where(x => x.Relation is OneToManyAttribute))
            {
                if (!(r.Property.GetValue(element) is IList children))
                    continue;
                var childType = r.Property.PropertyType.GetGenericArguments()[0];
                var inverse = Relations.ForeignKey(childType, type);
                var childKey = Relations.PrimaryKey(conn, childType);
                foreach (var child in children)
                {
                    if (child == null)
                        continue;
                    inverse?.SetValue(child, Convert.ChangeType(id, inverse.PropertyType));
                    if (childKey.GetValue(child) != null)
                        conn.Update(child);
                }
                if (inverse == null)
                    continue;
                // Rows that pointed at the parent and are no longer among its children are let go.
                var keys = children.Cast<object>().Where(c => c != null).Select(c => childKey.GetValue(c)).Where(k => k != null).ToList();
                var mapping = conn.GetMapping(childType);
                conn.Execute($"update \"{mapping.TableName}\" set \"{inverse.Name}\" = null where \"{inverse.Name}\" = ?"
                    + (keys.Count == 0 ? "" : $" and \"{mapping.PK.Name}\" not in ({string.Join(",", keys.Select(_ => "?"))})"),
                    new[] { id }.Concat(keys).ToArray());
            }
        }
    }

    static class Relations
    {
        public static PropertyInfo PrimaryKey(SQLiteConnection conn, Type type)
        {
            return type.GetRuntimeProperty(conn.GetMapping(type).PK.PropertyName);
        }

        public static PropertyInfo ForeignKey(Type type, Type foreignType)
        {
            return type.GetRuntimeProperties().FirstOrDefault(p => p.GetCustomAttribute<ForeignKeyAttribute>(true)?.ForeignType == foreignType);
        }
    }
}
