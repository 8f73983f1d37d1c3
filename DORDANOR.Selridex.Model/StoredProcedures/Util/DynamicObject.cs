/*
 * Turns query results into DynamicDto objects holding column names and rows, each row a list of
 * cell values in column order. Build streams through a data reader, while the other two methods
 * fill a DataSet through a provider-supplied adapter and pick one result set by index. SqlCommand
 * here is MySqlConnector's MySqlCommand.
 */
using DORDANOR.Selridex.Model.StoredProcedures.Model;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using SqlCommand = MySqlConnector.MySqlCommand;
using System.Linq;

namespace DORDANOR.Selridex.Model.StoredProcedures.Util
{
    public class DynamicObject
    {
        public static DynamicDto Build(IDbCommand cmd)
        {
            DynamicDto result = new DynamicDto();

            var listRaw = new List<object>();
            // Only the reader is disposed when this block ends; the command and its connection
            // remain the caller's to manage.
            using (var reader = cmd.ExecuteReader())
            {
                var columns = new List<string>();
                DataTable schemaTable = reader.GetSchemaTable();
                // If no schema table is returned, the column list stays empty while rows are still
                // read.
                if (schemaTable != null)
                    columns.AddRange(schemaTable?.Rows.Cast<DataRow>().Select(col => col.Field<string>("ColumnName")));
                result.Column = columns.ToList();

                while (reader.Read())
                {
                    var row = new List<object>();
                    listRaw.Add(row);
                    // Cells are the reader's raw values, so database nulls appear as DBNull.Value
                    // rather than null.
                    for (int i = 0; i < reader.FieldCount; i++)
                        row.Add(reader[i]);
                }

                result.Data = listRaw.ToList();
            }

            return result;
        }
        public static IEnumerable<ImportMappingExcelResultModel> BuildMappingResult(SqlCommand cmd)
        {
            List<ImportMappingExcelResultModel> result = new List<ImportMappingExcelResultModel>();
            // Resolving the factory from the command's connection gives an adapter for that same
            // provider.
            var factory = DbProviderFactories.GetFactory(cmd.Connection);
            var adapter = factory.CreateDataAdapter();
            adapter.SelectCommand = cmd;
            DataSet ds = new DataSet();
            adapter.Fill(ds);


            // Only the second result set (index 1) is mapped; with zero or one result sets an
            // empty list is returned.
            if (ds.Tables.Count > 1)
            {
                if (ds.Tables[1] != null)
                {
                    result = ds.Tables[1].ToList<ImportMappingExcelResultModel>();
                }
            }

            return result;
        }
        public static DynamicDto BuildBySqlCommand(SqlCommand cmd, int tableNumber)
        {
            DynamicDto result = new DynamicDto();
            var factory = DbProviderFactories.GetFactory(cmd.Connection);
            var adapter = factory.CreateDataAdapter();
            adapter.SelectCommand = cmd;
            DataSet ds = new DataSet();
            adapter.Fill(ds);


            // An out-of-range index returns the new DynamicDto without setting Column or Data,
            // e.g. tableNumber 2 when only two result sets came back.
            if (ds.Tables.Count > tableNumber)
            {
                if (ds.Tables[tableNumber] != null)
                {
                    var listRaw = new List<object>();
                    {
                        var columns = new List<string>();
                        DataTable table = ds.Tables[tableNumber];
                        if (table != null)
                            columns.AddRange(table?.Columns.Cast<DataColumn>().Select(col => col.ColumnName));
                        var colCount = table?.Columns.Count;

                        var rows = ds.Tables[tableNumber]?.Rows;

                        result.Column = columns.ToList();



                        // Cells are copied by position up to the column count, with DBNull.Value
                        // kept as is.
                        foreach (DataRow dr in rows)
                        {
                            var row = new List<object>();
                            listRaw.Add(row);
                            for (int i = 0; i < colCount; i++)
                                row.Add(dr[i]);
                        }

                        result.Data = listRaw.ToList();
                    }
                }
            }
            return result;
        }


    }
}
