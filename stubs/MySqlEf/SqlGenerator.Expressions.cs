// Stand-in: EF6 provider for MariaDB over MySqlConnector (no EF6 provider for MariaDB/MySQL is served here).
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Globalization;
using System.Linq;
using MySqlConnector;

namespace MySqlEf
{
    sealed partial class SqlGenerator
    {
        static readonly Dictionary<string, string> SameArgumentFunctions = new Dictionary<string, string>
        {
            ["ToUpper"] = "UPPER", ["ToLower"] = "LOWER", ["Trim"] = "TRIM", ["LTrim"] = "LTRIM", ["RTrim"] = "RTRIM",
            ["Length"] = "CHAR_LENGTH", ["Substring"] = "SUBSTRING", ["Concat"] = "CONCAT", ["Left"] = "LEFT",
            ["Right"] = "RIGHT", ["Replace"] = "REPLACE", ["Reverse"] = "REVERSE", ["IndexOf"] = "LOCATE",
            ["Year"] = "YEAR", ["Month"] = "MONTH", ["Day"] = "DAY", ["Hour"] = "HOUR", ["Minute"] = "MINUTE",
            ["Second"] = "SECOND", ["DayOfYear"] = "DAYOFYEAR", ["TruncateTime"] = "DATE",
            ["Abs"] = "ABS", ["Round"] = "ROUND", ["Floor"] = "FLOOR", ["Ceiling"] = "CEILING",
            ["Truncate"] = "TRUNCATE", ["Power"] = "POWER", ["NewGuid"] = "UUID",
        };

        /// <summary>
        /// Only these six units are mapped, so the canonical date functions for milliseconds,
        /// microseconds and nanoseconds (such as AddMilliseconds or DiffMilliseconds) fall through
        /// to the NotSupportedException at the end of Function.
        /// </summary>
        static readonly Dictionary<string, string> DateUnits = new Dictionary<string, string>
        {
            ["Years"] = "YEAR", ["Months"] = "MONTH", ["Days"] = "DAY", ["Hours"] = "HOUR",
            ["Minutes"] = "MINUTE", ["Seconds"] = "SECOND",
        };

        /// <summary>The shape of an expression: a scalar's SQL, or a Dictionary for rows and entities.</summary>
        object Resolve(DbExpression e)
        {
            switch (e)
            {
                case DbVariableReferenceExpression v:
                    return _vars[v.VariableName];
                case DbPropertyExpression p:
                    return Resolve(p.Instance) is Dictionary<string, object> members
                        ? members[p.Property.Name]
                        : throw new NotSupportedException("MySqlEf: property " + p.Property.Name + " of a scalar.");
                case DbNewInstanceExpression n when n.ResultType.EdmType is StructuralType st:
                {
                    var props = st.Members.OfType<EdmProperty>().ToList();
                    var shape = new Dictionary<string, object>();
                    for (var i = 0; i < props.Count; i++) shape[props[i].Name] = Resolve(n.Arguments[i]);
                    return shape;
                }
                default:
                    return Visit(e);
            }
        }

        string Visit(DbExpression e)
        {
            switch (e)
            {
                case DbConstantExpression c:
                    return Constant(c.Value);
                case DbNullExpression _:
                    return "NULL";
                case DbParameterReferenceExpression p:
                    return "@" + p.ParameterName;
                case DbVariableReferenceExpression _:
                case DbPropertyExpression _:
                    return Resolve(e) as string
                        ?? throw new NotSupportedException("MySqlEf: a row or entity value cannot be used as a scalar (" + e.ExpressionKind + ").");
                case DbElementExpression el:
                    return "(" + Render(Rel(el.Argument)) + ")";   // a one-column, at most one-row subquery
                case DbComparisonExpression c:
                    return "(" + Visit(c.Left) + " " + ComparisonOperator(c.ExpressionKind) + " " + Visit(c.Right) + ")";
                case DbAndExpression a:
                    return "(" + Visit(a.Left) + " AND " + Visit(a.Right) + ")";
                case DbOrExpression o:
                    return "(" + Visit(o.Left) + " OR " + Visit(o.Right) + ")";
                case DbNotExpression n when n.Argument is DbIsEmptyExpression x:
                    return "(EXISTS (" + RenderForExists(x.Argument) + "))";
                case DbNotExpression n:
                    return "(NOT " + Visit(n.Argument) + ")";
                case DbIsNullExpression n:
                    return "(" + Visit(n.Argument) + " IS NULL)";
                case DbArithmeticExpression a:
                    return Arithmetic(a);
                case DbCaseExpression c:
                    return "(CASE" + string.Concat(c.When.Select((w, i) => " WHEN " + Visit(w) + " THEN " + Visit(c.Then[i])))
                           + " ELSE " + Visit(c.Else) + " END)";
                case DbCastExpression c:
                    return "CAST(" + Visit(c.Argument) + " AS " + CastType(c.ResultType) + ")";
                case DbLikeExpression l:
                    // MariaDB's default escape is a backslash; EF's patterns never need one, so always name the escape.
                    return "(" + Visit(l.Argument) + " LIKE " + Visit(l.Pattern) + " ESCAPE "
                           + (l.Escape is DbNullExpression ? "'" + MySqlProviderManifest.LikeEscape + "'" : Visit(l.Escape)) + ")";
                case DbInExpression i:
                    return "(" + Visit(i.Item) + " IN (" + string.Join(", ", i.List.Select(Visit)) + "))";
                case DbIsEmptyExpression x:
                    return "(NOT EXISTS (" + RenderForExists(x.Argument) + "))";
                case DbFunctionExpression f:
                    return Function(f);
                default:
                    // Inheritance nodes such as IsOf and Treat, and reference or navigation nodes,
                    // have no case here, so a query that contains them throws instead of being
                    // translated.
                    throw new NotSupportedException("MySqlEf: expression " + e.ExpressionKind + " is not supported.");
            }
        }

        static string ComparisonOperator(DbExpressionKind kind)
        {
            switch (kind)
            {
                case DbExpressionKind.Equals: return "=";
                case DbExpressionKind.NotEquals: return "<>";
                case DbExpressionKind.LessThan: return "<";
                case DbExpressionKind.LessThanOrEquals: return "<=";
                case DbExpressionKind.GreaterThan: return ">";
                default: return ">=";
            }
        }

        string Arithmetic(DbArithmeticExpression a)
        {
            if (a.ExpressionKind == DbExpressionKind.UnaryMinus) return "(-" + Visit(a.Arguments[0]) + ")";
            string op;
            switch (a.ExpressionKind)
            {
                case DbExpressionKind.Plus: op = "+"; break;
                case DbExpressionKind.Minus: op = "-"; break;
                case DbExpressionKind.Multiply: op = "*"; break;
                case DbExpressionKind.Modulo: op = "%"; break;
                default: op = IsInteger(a.ResultType) ? "DIV" : "/"; break;
            }
            return "(" + Visit(a.Arguments[0]) + " " + op + " " + Visit(a.Arguments[1]) + ")";
        }

        static bool IsInteger(TypeUsage type)
        {
            var kind = ((PrimitiveType)type.EdmType).PrimitiveTypeKind;
            return kind == PrimitiveTypeKind.Byte || kind == PrimitiveTypeKind.SByte || kind == PrimitiveTypeKind.Int16
                   || kind == PrimitiveTypeKind.Int32 || kind == PrimitiveTypeKind.Int64;
        }

        static string CastType(TypeUsage type)
        {
            switch (((PrimitiveType)type.EdmType).PrimitiveTypeKind)
            {
                case PrimitiveTypeKind.Byte: return "UNSIGNED";
                case PrimitiveTypeKind.Boolean:
                case PrimitiveTypeKind.SByte:
                case PrimitiveTypeKind.Int16:
                case PrimitiveTypeKind.Int32:
                case PrimitiveTypeKind.Int64: return "SIGNED";
                case PrimitiveTypeKind.Decimal:
                    return "DECIMAL(" + (MySqlProviderManifest.Facet<byte?>(type, "Precision") ?? 65) + ", "
                           + (MySqlProviderManifest.Facet<byte?>(type, "Scale") ?? 30) + ")";
                case PrimitiveTypeKind.Double: return "DOUBLE";
                case PrimitiveTypeKind.Single: return "FLOAT";
                case PrimitiveTypeKind.String: return "CHAR";
                case PrimitiveTypeKind.Guid: return "CHAR(36)";
                case PrimitiveTypeKind.DateTime: return "DATETIME(6)";
                case PrimitiveTypeKind.Time: return "TIME(6)";
                case PrimitiveTypeKind.Binary: return "BINARY";
                // Casts to DateTimeOffset and to the spatial types reach this default and throw.
                default: throw new NotSupportedException("MySqlEf: cast to " + type.EdmType.Name + " is not supported.");
            }
        }

        string Function(DbFunctionExpression f)
        {
            // Functions outside the Edm namespace, such as store functions, are rejected outright
            // rather than emitted by name.
            if (f.Function.NamespaceName != "Edm")
                throw new NotSupportedException("MySqlEf: function " + f.Function.FullName + " is not supported.");
            var name = f.Function.Name;
            var args = f.Arguments.Select(Visit).ToList();
            if (SameArgumentFunctions.TryGetValue(name, out var sqlName))
                return sqlName + "(" + string.Join(", ", args) + ")";
            if (name.StartsWith("Add") && DateUnits.TryGetValue(name.Substring(3), out var unit))
                return "DATE_ADD(" + args[0] + ", INTERVAL " + args[1] + " " + unit + ")";
            if (name.StartsWith("Diff") && DateUnits.TryGetValue(name.Substring(4), out unit))
                return "TIMESTAMPDIFF(" + unit + ", " + args[0] + ", " + args[1] + ")";
            switch (name)
            {
                case "CurrentDateTime": return "NOW(6)";
                case "CurrentUtcDateTime": return "UTC_TIMESTAMP(6)";
                case "Contains": return "(LOCATE(" + args[1] + ", " + args[0] + ") > 0)";
                case "StartsWith": return "(LOCATE(" + args[1] + ", " + args[0] + ") = 1)";
                case "EndsWith": return "(RIGHT(" + args[0] + ", CHAR_LENGTH(" + args[1] + ")) = " + args[1] + ")";
                case "Millisecond": return "(MICROSECOND(" + args[0] + ") DIV 1000)";
                case "BitwiseAnd": return "(" + args[0] + " & " + args[1] + ")";
                case "BitwiseOr": return "(" + args[0] + " | " + args[1] + ")";
                case "BitwiseXor": return "(" + args[0] + " ^ " + args[1] + ")";
                case "BitwiseNot": return "(~" + args[0] + ")";
                default: throw new NotSupportedException("MySqlEf: canonical function Edm." + name + " is not supported.");
            }
        }

        /// <summary>Integers, decimals, booleans and plain strings become literals in queries; all else (and all DML values) parameters.</summary>
        string Constant(object value)
        {
            if (!_constantsAsParameters)
            {
                switch (value)
                {
                    case bool b: return b ? "TRUE" : "FALSE";
                    case byte _:
                    case short _:
                    case int _:
                    case long _:
                    case decimal _:
                        return Convert.ToString(value, CultureInfo.InvariantCulture);
                    case string s when s.IndexOf('\\') < 0:
                        return "'" + s.Replace("'", "''") + "'";
                }
            }
            var name = "_p" + _parameters.Count;
            _parameters.Add(new MySqlParameter(name, value));
            return "@" + name;
        }
    }
}
