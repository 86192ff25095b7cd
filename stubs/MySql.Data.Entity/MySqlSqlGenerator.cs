// Stand-in for MySQL's Entity Framework 6 provider (MySql.Data.Entity), which the package registry here does not
// serve. It writes MySQL for the command trees EFDbContext's repositories produce: queries (scan, filter, project,
// limit, and the exists over a single-row table that Any() makes) and insert/update/delete. Values go in as parameters.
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

        private readonly Dictionary<string, string> variables = new Dictionary<string, string>();
        private int aliasCount;
        private bool dml;

        public string Generate(DbCommandTree tree)
        {
            // every value of an insert, update or delete goes in as a parameter
            dml = tree is DbModificationCommandTree;
            switch (tree)
            {
                case DbQueryCommandTree query:
                    return ToSql(Relation(query.Query));
                case DbInsertCommandTree insert:
                    return Insert(insert);
                case DbUpdateCommandTree update:
                    return Update(update);
                case DbDeleteCommandTree delete:
                    variables[delete.Target.VariableName] = null;
                    return "DELETE FROM " + Table(delete.Target) + " WHERE " + Scalar(delete.Predicate);
                default:
                    throw new NotSupportedException("MySql.Data.Entity does not support " + tree.GetType().Name);
            }
        }

        // ---------------------------------------------------------------- DML

        private string Insert(DbInsertCommandTree tree)
        {
            variables[tree.Target.VariableName] = null;
            string table = Table(tree.Target);
            var columns = tree.SetClauses.Cast<DbSetClause>().Select(c => Scalar(c.Property)).ToList();
            var values = tree.SetClauses.Cast<DbSetClause>().Select(c => Scalar(c.Value)).ToList();
            var sql = new StringBuilder("INSERT INTO " + table + "(" + string.Join(", ", columns) + ") VALUES (" + string.Join(", ", values) + ")");
            if (tree.Returning != null)
            {
                // the identity key the insert made, found by LAST_INSERT_ID()
                string key = Quote(((EntitySetBase)((DbScanExpression)tree.Target.Expression).Target).ElementType.KeyMembers[0].Name);
                var returning = ((DbNewInstanceExpression)tree.Returning).Arguments.Select(Scalar);
                sql.Append("; SELECT " + string.Join(", ", returning) + " FROM " + table + " WHERE ROW_COUNT() > 0 AND " + key + " = LAST_INSERT_ID()");
            }
            return sql.ToString();
        }

        private string Update(DbUpdateCommandTree tree)
        {
            variables[tree.Target.VariableName] = null;
            var sets = tree.SetClauses.Cast<DbSetClause>().Select(c => Scalar(c.Property) + " = " + Scalar(c.Value));
            return "UPDATE " + Table(tree.Target) + " SET " + string.Join(", ", sets) + " WHERE " + Scalar(tree.Predicate);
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

        /// <summary>One SELECT being built: each node of a repository's query adds its clause to it.</summary>
        private class Select
        {
            public string Columns, From, Where, Limit;
            public string Alias;
        }

        private Select Relation(DbExpression e)
        {
            switch (e)
            {
                case DbScanExpression scan:
                    return Table(Table(scan.Target), "Extent" + ++aliasCount);
                case DbFilterExpression filter:
                {
                    var s = Input(filter.Input);
                    if (s.Columns != null || s.Where != null || s.Limit != null)
                    {
                        // A filter over a node that already has a column list, WHERE or LIMIT is
                        // not wrapped in a subquery here, so it falls through to the throw below;
                        // MySQL's generator nests such inputs in a derived table.
                        break;
                    }
                    s.Where = Scalar(filter.Predicate);
                    return s;
                }
                case DbProjectExpression project:
                {
                    // a projection keeps the rows: it takes the LIMIT below it
                    var s = Input(project.Input);
                    if (s.Columns != null)
                    {
                        break;
                    }
                    s.Columns = Columns(project.Projection);
                    return s;
                }
                case DbLimitExpression limit:
                {
                    var s = Relation(limit.Argument);
                    if (s.Limit != null)
                    {
                        break;
                    }
                    s.Limit = Scalar(limit.Limit);
                    return s;
                }
                case DbNewInstanceExpression rows when rows.ResultType.EdmType is CollectionType:
                    // a collection of constant rows, such as the single row Any() selects from
                    return Table("(" + string.Join(" UNION ALL ", rows.Arguments.Select(a => "SELECT " + Columns(a))) + ")", "SingleRowTable" + ++aliasCount);
            }
            // Sorting, joins, grouping, Skip and every other relational node not matched above
            // throw here, while MySQL's generator translates them.
            throw new NotSupportedException("MySql.Data.Entity does not support the query expression " + e.ExpressionKind);
        }

        private static Select Table(string source, string alias)
        {
            return new Select { From = source + " AS " + Quote(alias), Alias = alias };
        }

        /// <summary>The input of a node, its variable naming the input's alias.</summary>
        private Select Input(DbExpressionBinding binding)
        {
            var s = Relation(binding.Expression);
            variables[binding.VariableName] = s.Alias;
            return s;
        }

        private static string ToSql(Select s)
        {
            if (s.Columns == null)
            {
                throw new NotSupportedException("MySql.Data.Entity does not support a query without a projection");
            }
            var sql = new StringBuilder("SELECT ").Append(s.Columns).Append(" FROM ").Append(s.From);
            if (s.Where != null) sql.Append(" WHERE ").Append(s.Where);
            if (s.Limit != null) sql.Append(" LIMIT ").Append(s.Limit);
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
                case DbPropertyExpression property when property.Instance is DbVariableReferenceExpression variable:
                {
                    string alias = variables[variable.VariableName];
                    return (alias == null ? "" : Quote(alias) + ".") + Quote(property.Property.Name);
                }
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
                    return "EXISTS (" + ToSql(Relation(isEmpty.Argument)) + ")";
                case DbNotExpression not:
                    return "(NOT " + Scalar(not.Argument) + ")";
                case DbIsNullExpression isNull:
                    return "(" + Scalar(isNull.Argument) + " IS NULL)";
                case DbLikeExpression like:
                    string escape = like.Escape is DbConstantExpression ec && ec.Value is string ev && ev.Length == 1 && ev != "'" && ev != "\\"
                        ? "'" + ev + "'" : like.Escape is DbNullExpression ? null : Scalar(like.Escape);
                    return "(" + Scalar(like.Argument) + " LIKE " + Scalar(like.Pattern) + (escape == null ? "" : " ESCAPE " + escape) + ")";
                case DbCaseExpression caseExpression:
                {
                    var sql = new StringBuilder("CASE");
                    for (int i = 0; i < caseExpression.When.Count; i++)
                    {
                        sql.Append(" WHEN ").Append(Scalar(caseExpression.When[i])).Append(" THEN ").Append(Scalar(caseExpression.Then[i]));
                    }
                    return sql.Append(" ELSE ").Append(Scalar(caseExpression.Else)).Append(" END").ToString();
                }
                default:
                    // Arithmetic, function calls, casts and other scalar kinds not matched above
                    // throw here, whereas MySQL's generator writes SQL for them.
                    throw new NotSupportedException("MySql.Data.Entity does not support the expression " + e.ExpressionKind);
            }
        }

        private string Constant(object value)
        {
            switch (value)
            {
                case bool b when !dml:
                    return b ? "1" : "0";
                case int i when !dml:
                    return i.ToString(CultureInfo.InvariantCulture);
                default:
                    // strings, dates, decimals, bytes, and every value of an insert/update/delete go in as parameters
                    string name = "p__c" + Constants.Count;
                    Constants.Add(new KeyValuePair<string, object>(name, value is Enum ? Convert.ToInt64(value, CultureInfo.InvariantCulture) : value));
                    return "@" + name;
            }
        }

        private static string Quote(string name)
        {
            return "`" + name.Replace("`", "``") + "`";
        }
    }
}
