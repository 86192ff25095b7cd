// Stand-in for MySQL's Entity Framework 6 provider (MySql.Data.Entity), which the package registry here does not
// serve. It writes MySQL for the command trees EFDbContext's repositories produce: queries (scan, filter, project,
// sort, limit/skip, group-by aggregates, joins, exists) and insert/update/delete. Values go in as parameters.
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Globalization;
using System.Linq;
using System.Text;

namespace MySql.Data.Entity
{
    internal class MySqlSqlGenerator
    {
        /// <summary>Constants of the tree that go in as parameters (DML values, strings, dates, decimals, bytes).</summary>
        public readonly List<KeyValuePair<string, object>> Constants = new List<KeyValuePair<string, object>>();

        private readonly Dictionary<string, Scope> variables = new Dictionary<string, Scope>();
        private int aliasCount;
        private bool dml;

        public string Generate(DbCommandTree tree)
        {
            // every value of an insert, update or delete goes in as a parameter
            dml = tree is DbModificationCommandTree;
            switch (tree)
            {
                case DbQueryCommandTree query:
                    return ToSql(Relation(query.Query), query.Query.ResultType);
                case DbInsertCommandTree insert:
                    return Insert(insert);
                case DbUpdateCommandTree update:
                    return Update(update);
                case DbDeleteCommandTree delete:
                    variables[delete.Target.VariableName] = new Scope(null);
                    return "DELETE FROM " + Table(delete.Target) + " WHERE " + Scalar(delete.Predicate);
                default:
                    throw new NotSupportedException("MySql.Data.Entity does not support " + tree.GetType().Name);
            }
        }

        // ---------------------------------------------------------------- DML

        private string Insert(DbInsertCommandTree tree)
        {
            variables[tree.Target.VariableName] = new Scope(null);
            string table = Table(tree.Target);
            var columns = tree.SetClauses.Cast<DbSetClause>().Select(c => Scalar(c.Property)).ToList();
            var values = tree.SetClauses.Cast<DbSetClause>().Select(c => Scalar(c.Value)).ToList();
            var sql = new StringBuilder("INSERT INTO " + table + "(" + string.Join(", ", columns) + ") VALUES (" + string.Join(", ", values) + ")");
            if (tree.Returning != null)
            {
                // the key the insert set is matched by its value, the identity by LAST_INSERT_ID()
                var keys = ((EntitySetBase)((DbScanExpression)tree.Target.Expression).Target).ElementType.KeyMembers.Select(k =>
                {
                    string column = Quote(k.Name);
                    int i = columns.IndexOf(column);
                    return column + " = " + (i >= 0 ? values[i] : "LAST_INSERT_ID()");
                });
                sql.Append("; SELECT " + SelectList(tree.Returning) + " FROM " + table + " WHERE ROW_COUNT() > 0 AND " + string.Join(" AND ", keys));
            }
            return sql.ToString();
        }

        private string Update(DbUpdateCommandTree tree)
        {
            variables[tree.Target.VariableName] = new Scope(null);
            string table = Table(tree.Target);
            var sets = tree.SetClauses.Cast<DbSetClause>().Select(c => Scalar(c.Property) + " = " + Scalar(c.Value)).ToList();
            if (sets.Count == 0)
            {
                // nothing to set (a concurrency check): touch the key so the row still counts as found
                string key = Quote(((EntitySetBase)((DbScanExpression)tree.Target.Expression).Target).ElementType.KeyMembers[0].Name);
                sets.Add(key + " = " + key);
            }
            string where = Scalar(tree.Predicate);
            string sql = "UPDATE " + table + " SET " + string.Join(", ", sets) + " WHERE " + where;
            if (tree.Returning != null)
            {
                sql += "; SELECT " + SelectList(tree.Returning) + " FROM " + table + " WHERE ROW_COUNT() > 0 AND " + where;
            }
            return sql;
        }

        private string SelectList(DbExpression returning)
        {
            return returning is DbNewInstanceExpression row
                ? string.Join(", ", row.Arguments.Select(Scalar))
                : Scalar(returning);
        }

        private static string Table(DbExpressionBinding target)
        {
            return Table((EntitySetBase)((DbScanExpression)target.Expression).Target);
        }

        private static string Table(EntitySetBase set)
        {
            // the schema (dbo) is ignored: the tables live in the connection's database
            return Quote(set.Table ?? set.Name);
        }

        // ---------------------------------------------------------------- queries

        /// <summary>Where a variable's columns are found: a table alias, a join of inputs, or a flattened join.</summary>
        private class Scope
        {
            public readonly string Alias;
            public readonly Dictionary<string, Scope> Children;
            public readonly bool Prefixed;

            public Scope(string alias, bool prefixed = false) { Alias = alias; Prefixed = prefixed; }
            public Scope(Dictionary<string, Scope> children) { Children = children; }

            public string Column(IList<string> path, int i)
            {
                if (Children != null)
                {
                    return Children[path[i]].Column(path, i + 1);
                }
                string name = Prefixed ? string.Join("_", path.Skip(i)) : path[i];
                return (Alias == null ? "" : Quote(Alias) + ".") + Quote(name);
            }
        }

        /// <summary>One SELECT being built; a node adds its clause while that keeps the meaning, else wraps it.</summary>
        private class Select
        {
            public string Columns, From, Where, GroupBy, OrderBy, Limit, Offset;
            public bool Distinct, IsTable;
            public Scope Scope;
        }

        private Select Relation(DbExpression e)
        {
            switch (e)
            {
                case DbScanExpression scan:
                    return Table(Table(scan.Target), "Extent" + ++aliasCount, true);
                case DbFilterExpression filter:
                {
                    var s = Input(filter.Input, i => i.Columns == null && i.GroupBy == null && i.Limit == null && i.Offset == null && !i.Distinct);
                    s.Where = s.Where == null ? Scalar(filter.Predicate) : "(" + s.Where + ") AND " + Scalar(filter.Predicate);
                    s.IsTable = false;
                    return s;
                }
                case DbProjectExpression project:
                {
                    // a projection keeps the rows: it takes the ORDER BY / LIMIT below it (MariaDB drops ORDER BY in derived tables)
                    var s = Input(project.Input, i => i.Columns == null && !i.Distinct);
                    if (!(project.Projection is DbVariableReferenceExpression))
                    {
                        s.Columns = Columns(project.Projection);
                    }
                    s.IsTable = false;
                    return s;
                }
                case DbSortExpression sort:
                {
                    var s = Input(sort.Input, i => i.Columns == null && i.Limit == null && i.Offset == null);
                    s.OrderBy = SortKeys(sort.SortOrder);
                    s.IsTable = false;
                    return s;
                }
                case DbSkipExpression skip:
                {
                    var s = Input(skip.Input, i => i.Columns == null && i.Limit == null && i.Offset == null);
                    s.OrderBy = SortKeys(skip.SortOrder);
                    s.Offset = Scalar(skip.Count);
                    s.Limit = "18446744073709551615";
                    s.IsTable = false;
                    return s;
                }
                case DbLimitExpression limit:
                {
                    var s = Relation(limit.Argument);
                    if (s.Limit != null && !(s.Offset != null && s.Limit == "18446744073709551615"))
                    {
                        s = Wrap(s, "Limit" + ++aliasCount, limit.Argument.ResultType);
                    }
                    s.Limit = Scalar(limit.Limit);
                    s.IsTable = false;
                    return s;
                }
                case DbDistinctExpression distinct:
                {
                    var s = Relation(distinct.Argument);
                    if (s.Columns == null || s.OrderBy != null || s.Limit != null)
                    {
                        s = Wrap(s, "Distinct" + ++aliasCount, distinct.Argument.ResultType);
                    }
                    s.Distinct = true;
                    return s;
                }
                case DbGroupByExpression group:
                {
                    var s = Relation(group.Input.Expression);
                    if (s.Columns != null || s.GroupBy != null || s.Limit != null || s.Distinct)
                    {
                        s = Wrap(s, group.Input.VariableName, group.Input.Expression.ResultType);
                    }
                    variables[group.Input.VariableName] = s.Scope;
                    variables[group.Input.GroupVariableName] = s.Scope;
                    var names = ((RowType)((CollectionType)group.ResultType.EdmType).TypeUsage.EdmType).Properties;
                    var keys = group.Keys.Select(Scalar).ToList();
                    var columns = keys.Concat(group.Aggregates.Select(Aggregate)).Select((c, i) => c + " AS " + Quote(names[i].Name));
                    s.Columns = string.Join(", ", columns);
                    s.GroupBy = keys.Count > 0 ? string.Join(", ", keys) : null;
                    s.OrderBy = null;
                    s.IsTable = false;
                    return s;
                }
                case DbJoinExpression join:
                {
                    string kind = join.ExpressionKind == DbExpressionKind.InnerJoin ? " INNER JOIN "
                        : join.ExpressionKind == DbExpressionKind.LeftOuterJoin ? " LEFT OUTER JOIN "
                        : throw new NotSupportedException("MySql.Data.Entity does not support " + join.ExpressionKind);
                    var left = JoinInput(join.Left, false);
                    var right = JoinInput(join.Right, true);
                    var s = new Select
                    {
                        From = left.From + kind + right.From + " ON " + Scalar(join.JoinCondition),
                        Scope = new Scope(new Dictionary<string, Scope> { { join.Left.VariableName, left.Scope }, { join.Right.VariableName, right.Scope } })
                    };
                    return s;
                }
                case DbCrossJoinExpression cross:
                {
                    var inputs = cross.Inputs.Select(i => JoinInput(i, true)).ToList();
                    var children = new Dictionary<string, Scope>();
                    for (int i = 0; i < inputs.Count; i++)
                    {
                        children[cross.Inputs[i].VariableName] = inputs[i].Scope;
                    }
                    return new Select { From = string.Join(" CROSS JOIN ", inputs.Select(i => i.From)), Scope = new Scope(children) };
                }
                case DbNewInstanceExpression rows when rows.ResultType.EdmType is CollectionType:
                {
                    // a collection of constant rows, such as the single row Any() selects from
                    string alias = "SingleRowTable" + ++aliasCount;
                    var selects = rows.Arguments.Select(a => "SELECT " + (a is DbNewInstanceExpression ? Columns(a) : Scalar(a) + " AS `X`"));
                    return Table("(" + string.Join(" UNION ALL ", selects) + ")", alias, false);
                }
                default:
                    throw new NotSupportedException("MySql.Data.Entity does not support the query expression " + e.ExpressionKind);
            }
        }

        private Select Table(string source, string alias, bool isTable)
        {
            return new Select { From = source + " AS " + Quote(alias), Scope = new Scope(alias), IsTable = isTable };
        }

        /// <summary>The input of a node: merged into the node's SELECT when canMerge allows it, else a derived table.</summary>
        private Select Input(DbExpressionBinding binding, Func<Select, bool> canMerge)
        {
            var s = Relation(binding.Expression);
            if (!canMerge(s))
            {
                s = Wrap(s, binding.VariableName, binding.Expression.ResultType);
            }
            variables[binding.VariableName] = s.Scope;
            return s;
        }

        private Select JoinInput(DbExpressionBinding binding, bool right)
        {
            var s = Relation(binding.Expression);
            if (s.Scope.Children != null && s.Where == null && s.Columns == null && s.Limit == null && s.OrderBy == null)
            {
                // a join inside a join stays a join
                s.From = right ? "(" + s.From + ")" : s.From;
            }
            else if (!s.IsTable)
            {
                s = Wrap(s, binding.VariableName, binding.Expression.ResultType);
            }
            variables[binding.VariableName] = s.Scope;
            return s;
        }

        /// <summary>Makes a SELECT a derived table of a new one; a join's columns get flat, prefixed names.</summary>
        private Select Wrap(Select inner, string alias, TypeUsage resultType)
        {
            bool prefixed = inner.Columns == null && (inner.Scope.Children != null || inner.Scope.Prefixed);
            if (inner.Columns == null && inner.Scope.Children != null)
            {
                var columns = new List<string>();
                Flatten(((CollectionType)resultType.EdmType).TypeUsage.EdmType as RowType, new List<string>(), inner.Scope, columns);
                inner.Columns = string.Join(", ", columns);
            }
            return new Select { From = "(" + ToSql(inner, null) + ") AS " + Quote(alias), Scope = new Scope(alias, prefixed) };
        }

        private static void Flatten(RowType row, List<string> path, Scope scope, List<string> columns)
        {
            foreach (var p in row.Properties)
            {
                path.Add(p.Name);
                if (p.TypeUsage.EdmType is RowType nested)
                {
                    Flatten(nested, path, scope, columns);
                }
                else
                {
                    columns.Add(scope.Column(path, 0) + " AS " + Quote(string.Join("_", path)));
                }
                path.RemoveAt(path.Count - 1);
            }
        }

        private string ToSql(Select s, TypeUsage resultType)
        {
            string columns = s.Columns;
            if (columns == null)
            {
                // name the columns in the order of the result row, never SELECT * at the top
                var row = resultType == null ? null : ((CollectionType)resultType.EdmType).TypeUsage.EdmType as RowType;
                columns = row == null ? "*" : string.Join(", ", row.Properties.Select(p => s.Scope.Column(new[] { p.Name }, 0) + " AS " + Quote(p.Name)));
            }
            var sql = new StringBuilder("SELECT ");
            if (s.Distinct) sql.Append("DISTINCT ");
            sql.Append(columns).Append(" FROM ").Append(s.From);
            if (s.Where != null) sql.Append(" WHERE ").Append(s.Where);
            if (s.GroupBy != null) sql.Append(" GROUP BY ").Append(s.GroupBy);
            if (s.OrderBy != null) sql.Append(" ORDER BY ").Append(s.OrderBy);
            if (s.Limit != null) sql.Append(" LIMIT ").Append(s.Limit);
            if (s.Offset != null) sql.Append(" OFFSET ").Append(s.Offset);
            return sql.ToString();
        }

        private string Columns(DbExpression projection)
        {
            if (projection is DbNewInstanceExpression row && row.ResultType.EdmType is RowType type)
            {
                return string.Join(", ", row.Arguments.Select((a, i) => Scalar(a) + " AS " + Quote(type.Properties[i].Name)));
            }
            return Scalar(projection) + " AS `X`";
        }

        private string SortKeys(IList<DbSortClause> keys)
        {
            return string.Join(", ", keys.Select(k => Scalar(k.Expression) + (k.Ascending ? " ASC" : " DESC")));
        }

        private string Aggregate(DbAggregate aggregate)
        {
            var function = (DbFunctionAggregate)aggregate;
            string name = function.Function.Name.ToUpperInvariant();
            name = name == "BIGCOUNT" ? "COUNT" : name;
            string argument = function.Arguments.Count == 0 ? "*" : Scalar(function.Arguments[0]);
            return name + "(" + (function.Distinct ? "DISTINCT " : "") + argument + ")";
        }

        // ---------------------------------------------------------------- scalars

        private string Scalar(DbExpression e)
        {
            switch (e)
            {
                case DbConstantExpression constant:
                    return Constant(constant.Value);
                case DbNullExpression _:
                    return "NULL";
                case DbParameterReferenceExpression parameter:
                    return "@" + parameter.ParameterName;
                case DbPropertyExpression property:
                {
                    var path = new List<string>();
                    DbExpression instance = property;
                    while (instance is DbPropertyExpression p)
                    {
                        path.Insert(0, p.Property.Name);
                        instance = p.Instance;
                    }
                    return variables[((DbVariableReferenceExpression)instance).VariableName].Column(path, 0);
                }
                case DbVariableReferenceExpression variable:
                    return variables[variable.VariableName].Column(new[] { "X" }, 0);
                case DbComparisonExpression c:
                    string op = c.ExpressionKind == DbExpressionKind.Equals ? " = " : c.ExpressionKind == DbExpressionKind.NotEquals ? " <> "
                        : c.ExpressionKind == DbExpressionKind.LessThan ? " < " : c.ExpressionKind == DbExpressionKind.LessThanOrEquals ? " <= "
                        : c.ExpressionKind == DbExpressionKind.GreaterThan ? " > " : " >= ";
                    return "(" + Scalar(c.Left) + op + Scalar(c.Right) + ")";
                case DbAndExpression and:
                    return "(" + Scalar(and.Left) + " AND " + Scalar(and.Right) + ")";
                case DbOrExpression or:
                    return "(" + Scalar(or.Left) + " OR " + Scalar(or.Right) + ")";
                case DbNotExpression notEmpty when notEmpty.Argument is DbIsEmptyExpression isEmpty:
                    return "EXISTS (" + ToSql(Relation(isEmpty.Argument), null) + ")";
                case DbNotExpression not:
                    return "(NOT " + Scalar(not.Argument) + ")";
                case DbIsNullExpression isNull:
                    return "(" + Scalar(isNull.Argument) + " IS NULL)";
                case DbLikeExpression like:
                    string escape = like.Escape is DbConstantExpression ec && ec.Value is string ev && ev.Length == 1 && ev != "'" && ev != "\\"
                        ? "'" + ev + "'" : like.Escape is DbNullExpression ? null : Scalar(like.Escape);
                    return "(" + Scalar(like.Argument) + " LIKE " + Scalar(like.Pattern) + (escape == null ? "" : " ESCAPE " + escape) + ")";
                case DbArithmeticExpression a:
                    if (a.ExpressionKind == DbExpressionKind.UnaryMinus)
                    {
                        return "(-" + Scalar(a.Arguments[0]) + ")";
                    }
                    bool integer = MySqlProviderServices.ClrTypeOf(a.ResultType) is Type t && (t == typeof(int) || t == typeof(long) || t == typeof(short));
                    string aop = a.ExpressionKind == DbExpressionKind.Plus ? " + " : a.ExpressionKind == DbExpressionKind.Minus ? " - "
                        : a.ExpressionKind == DbExpressionKind.Multiply ? " * " : a.ExpressionKind == DbExpressionKind.Modulo ? " % "
                        : integer ? " DIV " : " / ";
                    return "(" + Scalar(a.Arguments[0]) + aop + Scalar(a.Arguments[1]) + ")";
                case DbCaseExpression caseExpression:
                {
                    var sql = new StringBuilder("CASE");
                    for (int i = 0; i < caseExpression.When.Count; i++)
                    {
                        sql.Append(" WHEN ").Append(Scalar(caseExpression.When[i])).Append(" THEN ").Append(Scalar(caseExpression.Then[i]));
                    }
                    return sql.Append(" ELSE ").Append(Scalar(caseExpression.Else)).Append(" END").ToString();
                }
                case DbCastExpression cast:
                    return "CAST(" + Scalar(cast.Argument) + " AS " + CastType(cast.ResultType) + ")";
                case DbFunctionExpression function:
                    return Function(function);
                case DbIsEmptyExpression empty:
                    return "(NOT EXISTS (" + ToSql(Relation(empty.Argument), null) + "))";
                case DbElementExpression element:
                    return "(" + ToSql(Relation(element.Argument), null) + ")";
                default:
                    throw new NotSupportedException("MySql.Data.Entity does not support the expression " + e.ExpressionKind);
            }
        }

        private string Constant(object value)
        {
            switch (value)
            {
                case bool b when !dml:
                    return b ? "1" : "0";
                case Enum _ when !dml:
                case int _ when !dml:
                case long _ when !dml:
                case short _ when !dml:
                case byte _ when !dml:
                case sbyte _ when !dml:
                    return Convert.ToInt64(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                default:
                    // strings, dates, decimals, bytes, and every value of an insert/update/delete go in as parameters
                    string name = "p__c" + Constants.Count;
                    Constants.Add(new KeyValuePair<string, object>(name, value is Enum ? Convert.ToInt64(value, CultureInfo.InvariantCulture) : value));
                    return "@" + name;
            }
        }

        private static string CastType(TypeUsage type)
        {
            var clr = MySqlProviderServices.ClrTypeOf(type);
            if (clr == typeof(int) || clr == typeof(long) || clr == typeof(short) || clr == typeof(bool) || clr == typeof(sbyte))
                return "SIGNED";
            if (clr == typeof(byte))
                return "UNSIGNED";
            if (clr == typeof(decimal))
            {
                byte precision = type.Facets.TryGetValue("Precision", false, out Facet p) && p.Value is byte pv ? pv : (byte)18;
                byte scale = type.Facets.TryGetValue("Scale", false, out Facet s) && s.Value is byte sv ? sv : (byte)2;
                return "DECIMAL(" + precision + ", " + scale + ")";
            }
            if (clr == typeof(double) || clr == typeof(float))
                return "DOUBLE";
            if (clr == typeof(DateTime))
                return "DATETIME";
            if (clr == typeof(byte[]))
                return "BINARY";
            return "CHAR";
        }

        private string Function(DbFunctionExpression f)
        {
            var a = f.Arguments.Select(Scalar).ToList();
            if (f.Function.NamespaceName != "Edm")
            {
                return f.Function.Name + "(" + string.Join(", ", a) + ")";
            }
            switch (f.Function.Name)
            {
                case "ToLower": return "LOWER(" + a[0] + ")";
                case "ToUpper": return "UPPER(" + a[0] + ")";
                case "Trim": return "TRIM(" + a[0] + ")";
                case "LTrim": return "LTRIM(" + a[0] + ")";
                case "RTrim": return "RTRIM(" + a[0] + ")";
                case "Length": return "CHAR_LENGTH(" + a[0] + ")";
                case "Concat": return "CONCAT(" + a[0] + ", " + a[1] + ")";
                case "Substring": return "SUBSTRING(" + a[0] + ", " + a[1] + ", " + a[2] + ")";
                case "Left": return "LEFT(" + a[0] + ", " + a[1] + ")";
                case "Right": return "RIGHT(" + a[0] + ", " + a[1] + ")";
                case "Replace": return "REPLACE(" + a[0] + ", " + a[1] + ", " + a[2] + ")";
                case "IndexOf": return "LOCATE(" + a[0] + ", " + a[1] + ")";
                case "Contains": return "(LOCATE(" + a[1] + ", " + a[0] + ") > 0)";
                case "StartsWith": return "(LEFT(" + a[0] + ", CHAR_LENGTH(" + a[1] + ")) = " + a[1] + ")";
                case "EndsWith": return "(RIGHT(" + a[0] + ", CHAR_LENGTH(" + a[1] + ")) = " + a[1] + ")";
                case "Year": case "Month": case "Day": case "Hour": case "Minute": case "Second":
                case "Abs": case "Floor": case "Round":
                    return f.Function.Name.ToUpperInvariant() + "(" + string.Join(", ", a) + ")";
                case "Ceiling": return "CEILING(" + a[0] + ")";
                case "CurrentDateTime": return "NOW()";
                case "TruncateTime": return "CAST(DATE(" + a[0] + ") AS DATETIME)";
                default:
                    throw new NotSupportedException("MySql.Data.Entity does not support the function " + f.Function.FullName);
            }
        }

        private static string Quote(string name)
        {
            return "`" + name.Replace("`", "``") + "`";
        }
    }
}
