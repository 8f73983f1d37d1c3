using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using DORDANOR.Selridex.Model.Context;
using DORDANOR.Selridex.Model.Entities;

namespace DORDANOR.Selridex.Model.StoredProcedures.Util
{
    /// <summary>
    /// What the procedures share to work on the per-segment tables laid out at the top of
    /// SelridexEntities.Segmen.cs: names quoted from Segmen/SegmenDetail rows, parameterised SQL on
    /// the context's own connection, and the columns of the version that a period used.
    /// </summary>
    internal static class ReportTable
    {
        internal const string Version = "_Version", Archive = "_Archive", Repository = "_Repository",
            RepositoryPrevious = "_RepositoryPrevious", Validation = "_Validation";

        /// <summary>
        /// A name quoted for MariaDB: in backticks, a backtick inside it doubled.
        /// </summary>
        internal static string Quote(string name)
        {
            return "`" + name.Replace("`", "``") + "`";
        }

        /// <summary>
        /// A text written into SQL that is kept and run later (a replacement): in single quotes, a
        /// quote and a backslash inside it doubled; null as the empty text.
        /// </summary>
        internal static string Text(string value)
        {
            return "'" + (value ?? "").Replace("\\", "\\\\").Replace("'", "''") + "'";
        }

        /// <summary>
        /// The segment's report table (no suffix) or one of its companions, as `dbo`.`name`.
        /// </summary>
        internal static string Name(Segmen segmen, string suffix = "")
        {
            return "`dbo`." + Quote(segmen.TableName + suffix);
        }

        /// <summary>
        /// Whether the segment's report table (no suffix) or one of its companions exists (none
        /// before GenerateTable makes them).
        /// </summary>
        internal static bool HasTable(this SelridexEntities context, Segmen segmen, string suffix = "")
        {
            using (var command = context.Command("SELECT COUNT(*) FROM information_schema.TABLES WHERE TABLE_SCHEMA = 'dbo' AND TABLE_NAME = @p0", segmen.TableName + suffix))
                return segmen.TableName != null && Convert.ToInt32(command.ExecuteScalar()) > 0;
        }

        /// <summary>
        /// A command on the context's connection (opened here when closed; EF then leaves it open
        /// until the context is disposed), in the context's transaction if one runs. The values are
        /// its parameters @p0, @p1, ... (null as DBNull). Dispose it, and its reader, after use.
        /// </summary>
        internal static DbCommand Command(this SelridexEntities context, string sql, params object[] values)
        {
            var connection = context.Database.Connection;
            if (connection.State != ConnectionState.Open)
                connection.Open();
            var command = connection.CreateCommand();
            command.CommandText = sql;
            command.Transaction = context.Database.CurrentTransaction?.UnderlyingTransaction;
            for (var i = 0; i < values.Length; i++)
            {
                var parameter = command.CreateParameter();
                parameter.ParameterName = "@p" + i;
                parameter.Value = values[i] ?? DBNull.Value;
                command.Parameters.Add(parameter);
            }
            return command;
        }

        internal static int Execute(this SelridexEntities context, string sql, params object[] values)
        {
            using (var command = context.Command(sql, values))
                return command.ExecuteNonQuery();
        }

        /// <summary>
        /// The SegmenDetail rows of the version that the period (yyyyMM) used: the VersionUsed of
        /// its SegmenFeedingHistory row, else Segmen.Version (so period 0 gives the current
        /// version), ordered by Sequence then SegmenDetailId. Values of a row follow Id in this order.
        /// </summary>
        internal static List<SegmenDetail> PeriodColumns(this SelridexEntities context, int segmenId, int period)
        {
            var version = context.SegmenFeedingHistory.Where(o => o.SegmenId == segmenId && o.Period == period).Select(o => o.VersionUsed).FirstOrDefault()
                ?? context.Segmen.Where(o => o.SegmenId == segmenId).Select(o => (int?)o.Version).FirstOrDefault();
            return context.SegmenDetail.Where(o => o.SegmenId == segmenId && o.Version == version)
                .OrderBy(o => o.Sequence).ThenBy(o => o.SegmenDetailId).ToList();
        }
    }
}
