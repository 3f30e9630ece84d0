// Stand-in for ServiceStack.OrmLite (no registry here serves it): only the members that src/ calls,
// written from those callers. Columns map to the public properties by name, table names carry the
// [Schema], and every value reaches the SQL as a parameter.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using ServiceStack.DataAnnotations;

namespace ServiceStack.DataAnnotations
{
    /// <summary>Schema of the class's table; derived classes inherit it.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class SchemaAttribute : Attribute
    {
        public SchemaAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    /// <summary>Key that the database numbers itself.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class AutoIncrementAttribute : Attribute
    {
    }
}

namespace ServiceStack.OrmLite
{
    public interface IOrmLiteDialectProvider
    {
        IDbConnection CreateConnection(string connectionString);
    }

    public class OrmLiteConnectionFactory
    {
        readonly string connectionString;
        readonly IOrmLiteDialectProvider provider;

        public OrmLiteConnectionFactory(string connectionString, IOrmLiteDialectProvider provider)
        {
            this.connectionString = connectionString;
            this.provider = provider;
        }

        public IDbConnection OpenDbConnection()
        {
            var db = provider.CreateConnection(connectionString);
            db.Open();
            return db;
        }
    }

    public class FieldDefinition
    {
        internal PropertyInfo Property { get; set; }
        public string FieldName { get; set; }
        public int? FieldLength { get; set; }
        public string DefaultValue { get; set; }
        public bool IsNullable { get; set; }
        public bool IsPrimaryKey { get; set; }
        public bool IsUnique { get; set; }
    }

    /// <summary>The table and columns of a class, made once per class.</summary>
    public class ModelDefinition
    {
        static readonly ConcurrentDictionary<Type, ModelDefinition> definitions = new ConcurrentDictionary<Type, ModelDefinition>();

        public string ModelName { get; private set; }
        internal string Table { get; private set; }
        internal List<FieldDefinition> Fields { get; private set; }
        /// <summary>
        /// Only a property marked [AutoIncrement] counts as the key here, and First throws when
        /// there is none. ServiceStack.OrmLite also takes a property named Id as the primary key.
        /// </summary>
        internal FieldDefinition PrimaryKey => Fields.First(f => f.IsPrimaryKey);

        internal static ModelDefinition For(Type type)
        {
            return definitions.GetOrAdd(type, t =>
            {
                var schema = t.GetCustomAttribute<SchemaAttribute>(true);
                return new ModelDefinition
                {
                    ModelName = t.Name,
                    Table = schema == null ? $"[{t.Name}]" : $"[{schema.Name}].[{t.Name}]",
                    Fields = t.GetProperties().Where(p => p.CanRead && p.CanWrite).Select(p => new FieldDefinition
                    {
                        Property = p,
                        FieldName = p.Name,
                        FieldLength = p.GetCustomAttribute<StringLengthAttribute>()?.MaximumLength,
                        IsNullable = !p.PropertyType.IsValueType || Nullable.GetUnderlyingType(p.PropertyType) != null,
                        IsPrimaryKey = p.IsDefined(typeof(AutoIncrementAttribute)),
                    }).ToList(),
                };
            });
        }

        public FieldDefinition GetFieldDefinition<T>(Expression<Func<T, object>> field)
        {
            var body = field.Body is UnaryExpression convert ? convert.Operand : field.Body;
            return Fields.First(f => f.FieldName == ((MemberExpression)body).Member.Name);
        }
    }

    public static class ModelDefinition<T>
    {
        public static ModelDefinition Definition => ModelDefinition.For(typeof(T));
    }

    public static class OrmLiteConnectionExtensions
    {
        static readonly Dictionary<ExpressionType, string> operators = new Dictionary<ExpressionType, string>
        {
            { ExpressionType.Equal, "=" }, { ExpressionType.NotEqual, "<>" },
            { ExpressionType.GreaterThanOrEqual, ">=" }, { ExpressionType.LessThanOrEqual, "<=" },
        };

        static IDbCommand Command(IDbConnection db, string sql, IEnumerable<object> values)
        {
            var cmd = db.CreateCommand();
            cmd.CommandText = sql;
            foreach (var value in values)
            {
                var param = cmd.CreateParameter();
                param.ParameterName = "@p" + cmd.Parameters.Count;
                param.Value = value ?? DBNull.Value;
                cmd.Parameters.Add(param);
            }
            return cmd;
        }

        static List<T> Query<T>(IDbConnection db, string where, List<object> values) where T : new()
        {
            var def = ModelDefinition<T>.Definition;
            var rows = new List<T>();
            using (var cmd = Command(db, $"select * from {def.Table} where {where}", values))
            using (var reader = cmd.ExecuteReader())
            {
                var columns = Enumerable.Range(0, reader.FieldCount)
                    .Select(i => def.Fields.FirstOrDefault(f => string.Equals(f.FieldName, reader.GetName(i), StringComparison.OrdinalIgnoreCase))).ToArray();
                while (reader.Read())
                {
                    var row = new T();
                    for (int i = 0; i < columns.Length; i++)
                    {
                        var field = columns[i];
                        // A NULL leaves the property's default.
                        if (field == null || reader.IsDBNull(i)) continue;
                        var type = Nullable.GetUnderlyingType(field.Property.PropertyType) ?? field.Property.PropertyType;
                        field.Property.SetValue(row, type == typeof(DateTime) ? reader.GetDateTime(i) : Convert.ChangeType(reader.GetValue(i), type, CultureInfo.InvariantCulture));
                    }
                    rows.Add(row);
                }
            }
            return rows;
        }

        /// <summary>The row with that key, or null.</summary>
        public static T GetByIdOrDefault<T>(this IDbConnection db, object id) where T : new()
        {
            return Query<T>(db, $"[{ModelDefinition<T>.Definition.PrimaryKey.FieldName}] = @p0", new List<object> { id }).FirstOrDefault();
        }

        /// <summary>
        /// Inserts the object when its key is 0 (the key stays 0: GetLastInsertId gives the new one),
        /// else updates the row with that key.
        /// </summary>
        public static void Save<T>(this IDbConnection db, T obj)
        {
            // ServiceStack.OrmLite's Save returns a bool and sets the new auto-increment key on
            // the object. This stub returns nothing.
            var def = ModelDefinition<T>.Definition;
            var key = def.PrimaryKey;
            var fields = def.Fields.Where(f => f != key).ToList();
            var values = fields.Select(f => f.Property.GetValue(obj)).ToList();
            var id = key.Property.GetValue(obj);
            string sql;
            if (Convert.ToInt64(id) == 0)
                sql = $"insert into {def.Table} ({string.Join(", ", fields.Select(f => $"[{f.FieldName}]"))}) values ({string.Join(", ", fields.Select((f, i) => "@p" + i))})";
            else
            {
                sql = $"update {def.Table} set {string.Join(", ", fields.Select((f, i) => $"[{f.FieldName}] = @p{i}"))} where [{key.FieldName}] = @p{fields.Count}";
                values.Add(id);
            }
            using (var cmd = Command(db, sql, values))
                cmd.ExecuteNonQuery();
        }

        public static long GetLastInsertId(this IDbConnection db)
        {
            // last_insert_rowid() is SQLite's. ServiceStack.OrmLite's SQL Server dialect reads
            // SCOPE_IDENTITY() instead.
            using (var cmd = Command(db, "select last_insert_rowid()", new object[0]))
                return Convert.ToInt64(cmd.ExecuteScalar());
        }

        public static List<T> Select<T>(this IDbConnection db, Expression<Func<T, bool>> predicate) where T : new()
        {
            var values = new List<object>();
            return Query<T>(db, Where(predicate.Body, values), values);
        }

        /// <summary>
        /// SQL for the predicates that callers write: ==, !=, >=, &lt;=, &amp;&amp;, a comparison with null
        /// as IS NULL, string.Trim(); anything that does not read the row is a parameter.
        /// </summary>
        static string Where(Expression e, List<object> values)
        {
            if (!ReadsRow(e))
                return Parameter(values, Value(e));
            if (e is BinaryExpression b)
            {
                if (b.NodeType == ExpressionType.AndAlso)
                    return $"({Where(b.Left, values)} and {Where(b.Right, values)})";
                // Only the operators in the table are translated. ||, < and > find no entry and
                // throw, and so does any method call other than Trim, all of which
                // ServiceStack.OrmLite translates.
                var left = Where(b.Left, values);
                if (ReadsRow(b.Right))
                    return $"{left} {operators[b.NodeType]} {Where(b.Right, values)}";
                var value = Value(b.Right);
                if (value == null)
                    return left + (b.NodeType == ExpressionType.Equal ? " is null" : " is not null");
                return $"{left} {operators[b.NodeType]} {Parameter(values, value)}";
            }
            if (e is MemberExpression m && m.Expression is ParameterExpression)
                return $"[{m.Member.Name}]";
            if (e is MethodCallExpression call && call.Method.Name == nameof(string.Trim))
                return $"trim({Where(call.Object, values)})";
            if (e.NodeType == ExpressionType.Convert)
                return Where(((UnaryExpression)e).Operand, values);
            throw new NotSupportedException(e.ToString());
        }

        static string Parameter(List<object> values, object value)
        {
            values.Add(value);
            return "@p" + (values.Count - 1);
        }

        static object Value(Expression e)
        {
            return Expression.Lambda(e).Compile().DynamicInvoke();
        }

        static bool ReadsRow(Expression e)
        {
            var finder = new RowFinder();
            finder.Visit(e);
            return finder.Found;
        }

        class RowFinder : ExpressionVisitor
        {
            public bool Found;

            protected override Expression VisitParameter(ParameterExpression node)
            {
                Found = true;
                return node;
            }
        }

        public static bool TableExists(this IDbConnection db, string tableName)
        {
            using (var cmd = Command(db, "select count(*) from pragma_table_list where type = 'table' and name = @p0 collate nocase", new object[] { tableName }))
                return Convert.ToInt64(cmd.ExecuteScalar()) > 0;
        }

        public static int ExecuteSql(this IDbConnection db, string sql)
        {
            using (var cmd = Command(db, sql, new object[0]))
                return cmd.ExecuteNonQuery();
        }

        public static void AddColumn(this IDbConnection db, Type modelType, FieldDefinition field)
        {
            var type = Nullable.GetUnderlyingType(field.Property.PropertyType) ?? field.Property.PropertyType;
            var sqlType = type == typeof(string) ? $"varchar({field.FieldLength ?? 8000})"
                : type == typeof(DateTime) ? "datetime" : type == typeof(double) ? "float" : "int";
            db.ExecuteSql($"alter table {ModelDefinition.For(modelType).Table} add column [{field.FieldName}] {sqlType}"
                + (string.IsNullOrEmpty(field.DefaultValue) ? "" : " default " + field.DefaultValue)
                + (field.IsNullable ? " null" : " not null"));
        }

        public static void DropColumn(this IDbConnection db, Type modelType, string columnName)
        {
            db.ExecuteSql($"alter table {ModelDefinition.For(modelType).Table} drop column [{columnName}]");
        }
    }
}
