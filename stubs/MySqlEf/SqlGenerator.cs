// Stand-in: EF6 provider for MariaDB over MySqlConnector (no EF6 provider for MariaDB/MySQL is served here).
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using MySqlConnector;

namespace MySqlEf
{
    sealed class GeneratedSql
    {
        public string Text;
        public List<MySqlParameter> Parameters;
        public Type[] ColumnTypes;   // CLR type of each result column of a query; null for DML
    }

    /// <summary>
    /// Turns EF6 command trees into MariaDB SQL. Identifiers are always backtick-quoted and strings are joined
    /// with CONCAT(), so the SQL also runs under sql_mode=MSSQL (ANSI_QUOTES, PIPES_AS_CONCAT).
    /// </summary>
    sealed partial class SqlGenerator
    {
        /// <summary>
        /// A SELECT being built. Shape says how to reach each member of the current element: a string (SQL of a
        /// scalar) or a Dictionary from member name to a nested shape. Operators merge into the same SELECT while
        /// the SQL clause order allows it; otherwise the SELECT becomes a derived table (Wrap).
        /// </summary>
        sealed class Sel
        {
            public string From;
            public object Shape;
            public TypeUsage Type;               // element type
            public readonly List<string> Where = new List<string>();
            public List<string> GroupBy;
            public string OrderBy, Skip, Take;
            public string Key;                   // the key columns of the table scanned, while From is that one table
            public bool Projected, Grouped, Distinct, IsJoin;

            public bool IsPlainFrom => Where.Count == 0 && !Projected && !Grouped && !Distinct
                                       && OrderBy == null && Skip == null && Take == null;
        }

        sealed class Column
        {
            public string[] Path;
            public string Alias;
            public TypeUsage Type;
        }

        const string MaxRows = "18446744073709551615";
        static readonly Regex ConstantSql = new Regex(@"^(\(*-?[0-9.]+\)*|NULL|TRUE|FALSE|'([^']|'')*'|@\w+)$");

        readonly List<MySqlParameter> _parameters = new List<MySqlParameter>();
        readonly Dictionary<string, object> _vars = new Dictionary<string, object>();
        int _aliases;
        bool _constantsAsParameters;

        public static GeneratedSql Generate(DbCommandTree tree)
        {
            var g = new SqlGenerator();
            foreach (var p in tree.Parameters) g._parameters.Add(new MySqlParameter { ParameterName = p.Key });
            var result = new GeneratedSql { Parameters = g._parameters };
            switch (tree)
            {
                case DbQueryCommandTree query:
                    var s = g.Rel(query.Query);
                    result.Text = g.Render(s);
                    result.ColumnTypes = Columns(s.Type).Select(c => ((PrimitiveType)c.Type.EdmType).ClrEquivalentType).ToArray();
                    break;
                case DbInsertCommandTree insert:
                    result.Text = g.Insert(insert);
                    break;
                case DbUpdateCommandTree update:
                    result.Text = g.Update(update);
                    break;
                case DbDeleteCommandTree delete:
                    result.Text = g.Delete(delete);
                    break;
                default:
                    throw new NotSupportedException("MySqlEf: command tree " + tree.CommandTreeKind + " is not supported.");
            }
            return result;
        }

        // ---------------------------------------------------------------- relational expressions

        Sel Rel(DbExpression e)
        {
            switch (e)
            {
                case DbScanExpression scan:
                {
                    var alias = NewAlias();
                    var props = ((EntityType)scan.Target.ElementType).Properties;
                    return new Sel
                    {
                        From = Table(scan.Target) + " AS " + alias, Type = ElementType(e),
                        Shape = props.ToDictionary(p => p.Name, p => (object)(alias + "." + Q(p.Name))),
                        Key = string.Join(", ", scan.Target.ElementType.KeyMembers.Select(k => alias + "." + Q(k.Name)))
                    };
                }
                case DbFilterExpression f:
                {
                    var s = Input(f.Input.Expression, x => x.Grouped || x.Distinct || x.Skip != null || x.Take != null);
                    s.Where.Add(Bind(f.Input.VariableName, s.Shape, () => Visit(f.Predicate)));
                    return s;
                }
                case DbProjectExpression p:
                {
                    var s = Input(p.Input.Expression, x => x.Distinct);
                    s.Shape = Bind(p.Input.VariableName, s.Shape, () => Resolve(p.Projection));
                    s.Type = ElementType(e);
                    s.Projected = true;
                    return s;
                }
                case DbSortExpression sort:
                {
                    var s = Input(sort.Input.Expression, x => x.Distinct || x.OrderBy != null || x.Skip != null || x.Take != null);
                    s.OrderBy = Bind(sort.Input.VariableName, s.Shape, () => Order(sort.SortOrder));
                    return s;
                }
                case DbSkipExpression skip:
                {
                    var s = Input(skip.Input.Expression, x => x.Distinct || x.OrderBy != null || x.Skip != null || x.Take != null);
                    s.OrderBy = Bind(skip.Input.VariableName, s.Shape, () => Order(skip.SortOrder));
                    s.Skip = Visit(skip.Count);
                    return s;
                }
                case DbLimitExpression limit:
                {
                    if (limit.WithTies) throw new NotSupportedException("MySqlEf: TOP ... WITH TIES is not supported by MariaDB.");
                    var s = Rel(limit.Argument);
                    if (s.Take != null) s = Wrap(s);
                    s.Take = Visit(limit.Limit);
                    return s;
                }
                case DbDistinctExpression d:
                {
                    var s = Rel(d.Argument);
                    if (s.Distinct || s.OrderBy != null || s.Skip != null || s.Take != null) s = Wrap(s);
                    s.Distinct = true;
                    return s;
                }
                case DbGroupByExpression g:
                    return GroupBy(g);
                case DbJoinExpression j:
                    var op = j.ExpressionKind == DbExpressionKind.InnerJoin ? "INNER JOIN"
                           : j.ExpressionKind == DbExpressionKind.LeftOuterJoin ? "LEFT OUTER JOIN"
                           : throw new NotSupportedException("MySqlEf: MariaDB has no FULL OUTER JOIN.");
                    return Join(new[] { j.Left, j.Right }, op, j.JoinCondition, e);
                case DbCrossJoinExpression c:
                    return Join(c.Inputs, "CROSS JOIN", null, e);
                case DbUnionAllExpression u:
                    return SetOperation("UNION ALL", u.Left, u.Right, e);
                case DbIntersectExpression i:
                    return SetOperation("INTERSECT", i.Left, i.Right, e);
                case DbExceptExpression x:
                    return SetOperation("EXCEPT", x.Left, x.Right, e);
                case DbNewInstanceExpression n:
                {
                    var type = ElementType(e);
                    var rows = n.Arguments.Select(a => "SELECT " + SelectList(Resolve(a), type)).ToList();
                    if (rows.Count == 0) rows.Add("SELECT " + string.Join(", ", Columns(type).Select(c => "NULL AS " + Q(c.Alias))) + " FROM DUAL WHERE FALSE");
                    var alias = NewAlias();
                    return new Sel { From = "(" + string.Join(" UNION ALL ", rows) + ") AS " + alias, Type = type, Shape = ShapeOf(type, alias) };
                }
                case DbApplyExpression a:
                    return Apply(a);
                default:
                    // OfType over an inheritance hierarchy and other relational node kinds without
                    // a case above land here and throw.
                    throw new NotSupportedException("MySqlEf: relational expression " + e.ExpressionKind + " is not supported.");
            }
        }

        Sel Input(DbExpression input, Func<Sel, bool> mustWrap)
        {
            var s = Rel(input);
            return mustWrap(s) ? Wrap(s) : s;
        }

        Sel Wrap(Sel s)
        {
            var alias = NewAlias();
            return new Sel { From = "(" + Render(s) + ") AS " + alias, Type = s.Type, Shape = ShapeOf(s.Type, alias) };
        }

        Sel GroupBy(DbGroupByExpression g)
        {
            var s = Input(g.Input.Expression, x => x.Grouped || x.Distinct || x.OrderBy != null || x.Skip != null || x.Take != null);
            var type = ElementType(g);
            var props = ((RowType)type.EdmType).Properties;
            var shape = new Dictionary<string, object>();
            var keys = Bind(g.Input.VariableName, s.Shape, () => g.Keys.Select(Visit).ToList());
            for (var i = 0; i < keys.Count; i++) shape[props[i].Name] = keys[i];
            Bind(g.Input.GroupVariableName, s.Shape, () =>
            {
                for (var i = 0; i < g.Aggregates.Count; i++) shape[props[keys.Count + i].Name] = Aggregate(g.Aggregates[i]);
                return shape;
            });
            // A bare integer in GROUP BY is a column position; a constant key groups like NULL does.
            s.GroupBy = keys.Select(k => ConstantSql.IsMatch(k) ? "NULL" : k).ToList();
            s.Shape = shape;
            s.Type = type;
            s.Projected = s.Grouped = true;
            return s;
        }

        string Aggregate(DbAggregate aggregate)
        {
            // A DbGroupAggregate, which hands the group's rows back as a collection (for example
            // GroupBy(k).Select(g => g)), is not a DbFunctionAggregate, so such a query throws
            // here.
            var f = aggregate as DbFunctionAggregate
                ?? throw new NotSupportedException("MySqlEf: aggregate " + aggregate.GetType().Name + " is not supported.");
            var arg = (f.Distinct ? "DISTINCT " : "") + Visit(f.Arguments[0]);
            switch (f.Function.Name)
            {
                case "Count":
                case "BigCount": return "COUNT(" + arg + ")";
                case "Max": return "MAX(" + arg + ")";
                case "Min": return "MIN(" + arg + ")";
                case "Sum": return "SUM(" + arg + ")";
                case "Avg": return "AVG(" + arg + ")";
                case "StDev": return "STDDEV_SAMP(" + arg + ")";
                case "StDevP": return "STDDEV_POP(" + arg + ")";
                case "Var": return "VAR_SAMP(" + arg + ")";
                case "VarP": return "VAR_POP(" + arg + ")";
                default: throw new NotSupportedException("MySqlEf: aggregate function " + f.Function.FullName + " is not supported.");
            }
        }

        Sel Join(IList<DbExpressionBinding> inputs, string op, DbExpression condition, DbExpression e)
        {
            var shape = new Dictionary<string, object>();
            var from = new StringBuilder();
            foreach (var input in inputs)
            {
                var s = Rel(input.Expression);
                if (!s.IsPlainFrom) s = Wrap(s);
                if (from.Length > 0) from.Append(' ').Append(op).Append(' ');
                from.Append(s.IsJoin ? "(" + s.From + ")" : s.From);
                shape[input.VariableName] = s.Shape;
            }
            if (condition != null)
            {
                var saved = new Dictionary<string, object>(_vars);
                foreach (var kv in shape) _vars[kv.Key] = kv.Value;
                from.Append(" ON ").Append(Visit(condition));
                _vars.Clear();
                foreach (var kv in saved) _vars[kv.Key] = kv.Value;
            }
            return new Sel { From = from.ToString(), Shape = shape, Type = ElementType(e), IsJoin = true };
        }

        /// <summary>
        /// MariaDB has no APPLY or LATERAL, and its derived tables cannot see outer columns. Only an apply of at most one
        /// row of one table (FirstOrDefault per row, e.g. GroupBy(k).Select(g => g.FirstOrDefault())) is rewritten: that
        /// table is joined on the key picked by a correlated LIMIT 1 subquery, which reuses (and so shadows) its alias.
        /// </summary>
        Sel Apply(DbApplyExpression a)
        {
            var left = Rel(a.Input.Expression);
            if (!left.IsPlainFrom) left = Wrap(left);
            var right = Bind(a.Input.VariableName, left.Shape, () => Rel(a.Apply.Expression));
            if (right.Key == null || right.Take != "1" || right.Grouped || right.Distinct)
                throw new NotSupportedException("MySqlEf: this query needs CROSS/OUTER APPLY, which MariaDB does not have "
                    + "(typically Take or a join inside a projection; only FirstOrDefault over one table is rewritten). "
                    + "Rewrite the query, e.g. as a join or two queries.");
            var op = a.ExpressionKind == DbExpressionKind.OuterApply ? " LEFT OUTER JOIN " : " INNER JOIN ";
            return new Sel
            {
                From = (left.IsJoin ? "(" + left.From + ")" : left.From) + op + right.From
                       + " ON (" + right.Key + ") = (" + Render(right, right.Key) + ")",
                Shape = new Dictionary<string, object> { [a.Input.VariableName] = left.Shape, [a.Apply.VariableName] = right.Shape },
                Type = ElementType(a), IsJoin = true
            };
        }

        Sel SetOperation(string op, DbExpression left, DbExpression right, DbExpression e)
        {
            var type = ElementType(e);
            var alias = NewAlias();
            return new Sel
            {
                From = "((" + Render(Rel(left)) + ") " + op + " (" + Render(Rel(right)) + ")) AS " + alias,
                Type = type, Shape = ShapeOf(type, alias)
            };
        }

        string Order(IEnumerable<DbSortClause> clauses)
        {
            // Constant keys do not order anything, and a bare integer would be read as a column position.
            var keys = clauses.Select(c => (Sql: Visit(c.Expression), Clause: c))
                .Where(k => !ConstantSql.IsMatch(k.Sql))
                .Select(k => k.Sql + (string.IsNullOrEmpty(k.Clause.Collation) ? "" : " COLLATE " + k.Clause.Collation)
                             + (k.Clause.Ascending ? "" : " DESC"))
                .ToList();
            return keys.Count == 0 ? null : string.Join(", ", keys);
        }

        string Render(Sel s, string selectList = null)
        {
            var sql = new StringBuilder("SELECT ");
            if (s.Distinct) sql.Append("DISTINCT ");
            sql.Append(selectList ?? SelectList(s.Shape, s.Type)).Append(" FROM ").Append(s.From);
            if (s.Where.Count > 0) sql.Append(" WHERE ").Append(string.Join(" AND ", s.Where));
            if (s.GroupBy?.Count > 0) sql.Append(" GROUP BY ").Append(string.Join(", ", s.GroupBy));
            if (s.OrderBy != null) sql.Append(" ORDER BY ").Append(s.OrderBy);
            if (s.Take != null) sql.Append(" LIMIT ").Append(s.Take);
            else if (s.Skip != null) sql.Append(" LIMIT ").Append(MaxRows);
            if (s.Skip != null) sql.Append(" OFFSET ").Append(s.Skip);
            return sql.ToString();
        }

        /// <summary>Renders a subquery for EXISTS: its columns do not matter unless it aggregates or is DISTINCT.</summary>
        string RenderForExists(DbExpression e)
        {
            var s = Rel(e);
            return s.Grouped || s.Distinct ? Render(s) : Render(s, "1");
        }

        static string SelectList(object shape, TypeUsage type) =>
            string.Join(", ", Columns(type).Select(c => Leaf(shape, c.Path) + " AS " + Q(c.Alias)));

        // ---------------------------------------------------------------- shapes and columns

        /// <summary>The scalar columns of an element type, depth first, each with a unique alias.</summary>
        static List<Column> Columns(TypeUsage type)
        {
            var columns = new List<Column>();
            Collect(type, new string[0], columns);
            var used = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var c in columns)
            {
                var name = c.Path.Length == 0 ? "X" : string.Join("_", c.Path);
                if (name.Length > 60) name = name.Substring(name.Length - 60);
                c.Alias = name;
                for (var n = 1; !used.Add(c.Alias); n++) c.Alias = name + n;
            }
            return columns;
        }

        static void Collect(TypeUsage type, string[] path, List<Column> columns)
        {
            if (type.EdmType is StructuralType st)
                foreach (var p in st.Members.OfType<EdmProperty>()) Collect(p.TypeUsage, path.Concat(new[] { p.Name }).ToArray(), columns);
            else
                columns.Add(new Column { Path = path, Type = type });
        }

        /// <summary>The shape of a derived table's element: every column read through the table alias.</summary>
        static object ShapeOf(TypeUsage type, string alias)
        {
            var shape = new Dictionary<string, object>();
            foreach (var c in Columns(type))
            {
                var sql = alias + "." + Q(c.Alias);
                if (c.Path.Length == 0) return sql;
                var d = shape;
                for (var i = 0; i < c.Path.Length - 1; i++)
                {
                    if (!d.TryGetValue(c.Path[i], out var next)) d[c.Path[i]] = next = new Dictionary<string, object>();
                    d = (Dictionary<string, object>)next;
                }
                d[c.Path[c.Path.Length - 1]] = sql;
            }
            return shape;
        }

        static string Leaf(object shape, string[] path)
        {
            foreach (var name in path) shape = ((Dictionary<string, object>)shape)[name];
            return (string)shape;
        }

        T Bind<T>(string variable, object shape, Func<T> body)
        {
            var had = _vars.TryGetValue(variable, out var old);
            _vars[variable] = shape;
            try { return body(); }
            finally
            {
                if (had) _vars[variable] = old;
                else _vars.Remove(variable);
            }
        }

        string NewAlias() => "t" + _aliases++;

        static TypeUsage ElementType(DbExpression e) => ((CollectionType)e.ResultType.EdmType).TypeUsage;

        static string Table(EntitySetBase set)
        {
            var es = (EntitySet)set;
            return Q(es.Schema ?? es.EntityContainer.Name) + "." + Q(es.Table ?? es.Name);
        }

        internal static string Q(string identifier) => "`" + identifier.Replace("`", "``") + "`";
    }
}
