// Stand-in: EF6 provider for MariaDB over MySqlConnector (no EF6 provider for MariaDB/MySQL is served here).
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Linq;

namespace MySqlEf
{
    sealed partial class SqlGenerator
    {
        string Insert(DbInsertCommandTree tree)
        {
            var table = Target(tree.Target);
            var values = tree.SetClauses.Cast<DbSetClause>().ToDictionary(c => ((DbPropertyExpression)c.Property).Property.Name, c => Visit(c.Value));
            var sql = "INSERT INTO " + table + " (" + string.Join(", ", values.Keys.Select(Q)) + ") VALUES (" + string.Join(", ", values.Values) + ")";
            if (tree.Returning == null) return sql;

            // Read server-generated values back: the identity key is LAST_INSERT_ID(), other keys are the inserted values.
            var keys = ((DbScanExpression)tree.Target.Expression).Target.ElementType.KeyMembers.Cast<EdmProperty>().Select(k =>
                Q(k.Name) + " = " + (k.StoreGeneratedPattern == StoreGeneratedPattern.Identity ? "LAST_INSERT_ID()"
                    : values.TryGetValue(k.Name, out var v) ? v
                    : throw new NotSupportedException("MySqlEf: server-computed key column " + k.Name + " cannot be read back.")));
            return sql + ";\nSELECT " + Returning(tree.Returning) + " FROM " + table + " WHERE " + string.Join(" AND ", keys);
        }

        string Update(DbUpdateCommandTree tree)
        {
            var table = Target(tree.Target);
            var keyNames = new HashSet<string>(((DbScanExpression)tree.Target.Expression).Target.ElementType.KeyMembers.Select(k => k.Name));
            var sets = tree.SetClauses.Cast<DbSetClause>().Select(c => Visit(c.Property) + " = " + Visit(c.Value)).ToList();
            if (sets.Count == 0)
            {
                // Nothing to set, but EF still needs the matched-row count: a self-assignment of the key reports it
                // (MySqlConnector reports matched rows unless UseAffectedRows=true).
                var key = Q(keyNames.First());
                sets.Add(key + " = " + key);
            }
            var sql = "UPDATE " + table + " SET " + string.Join(", ", sets) + " WHERE " + Visit(tree.Predicate);
            if (tree.Returning == null) return sql;

            // The key values come from the predicate; ROW_COUNT() makes a failed (concurrency) update return no row.
            var keys = Conjuncts(tree.Predicate).OfType<DbComparisonExpression>()
                .Where(c => c.ExpressionKind == DbExpressionKind.Equals && c.Left is DbPropertyExpression p && keyNames.Contains(p.Property.Name))
                .Select(c => Visit(c.Left) + " = " + Visit(c.Right));
            return sql + ";\nSELECT " + Returning(tree.Returning) + " FROM " + table
                   + " WHERE ROW_COUNT() > 0 AND " + string.Join(" AND ", keys);
        }

        string Delete(DbDeleteCommandTree tree) =>
            "DELETE FROM " + Target(tree.Target) + " WHERE " + Visit(tree.Predicate);

        /// <summary>Binds the DML target: columns are referred to unqualified, values are always parameters.</summary>
        string Target(DbExpressionBinding target)
        {
            _constantsAsParameters = true;
            var set = ((DbScanExpression)target.Expression).Target;
            _vars[target.VariableName] = ((EntityType)set.ElementType).Properties.ToDictionary(p => p.Name, p => (object)Q(p.Name));
            return Table(set);
        }

        string Returning(DbExpression returning) => SelectList(Resolve(returning), returning.ResultType);

        static IEnumerable<DbExpression> Conjuncts(DbExpression e) =>
            e is DbAndExpression a ? Conjuncts(a.Left).Concat(Conjuncts(a.Right)) : new[] { e };
    }
}
