/*
 * Maps ADO.NET results onto objects by reflection. MapToList reads a DbDataReader and matches
 * columns to public instance properties by case-insensitive name. ToList and FirstOrDefault build
 * objects from DataTable rows through CreateItemFromRow, which reads one column per property by
 * the property's exact name. DBNull becomes null in both paths.
 */
using System.Collections.Generic;
using System.Data;
using System;
using System.Linq;
using System.Data.Common;
using System.Reflection;


namespace DORDANOR.Selridex.Model.StoredProcedures.Util
{
    public static class DataReaderExtensions
    {
        /// <summary>
        /// Extensión para ejecutar select, cuyo resultado será mapeado a un model.
        /// </summary>
        /// <typeparam name="T">Tipo Genérico de Respuesta</typeparam>
        /// <param name="dr">Pasar esta propiedad (esto)</param>
        public static List<T> MapToList<T>(this DbDataReader dr) where T : new()
        {
            // Returns null, not an empty list, when the reader is null or has no rows, so callers
            // must check for null.
            if (dr == null || !dr.HasRows) return null;
            var type = typeof(T);
            var list = new List<T>();
            var props = type.GetProperties(BindingFlags.Public | BindingFlags.Instance);
            // Upper-casing the keys makes matching case-insensitive; two properties whose names
            // differ only in case would make ToDictionary throw.
            var propsDictionary = props.ToDictionary(p => p.Name.ToUpper(), p => p);
            while (dr.Read())
            {
                var item = new T();
                for (var fieldIndex = 0; fieldIndex < dr.FieldCount; fieldIndex++)
                {
                    // Columns with no matching property are skipped, and properties without a
                    // setter keep their default.
                    if (!propsDictionary.ContainsKey(dr.GetName(fieldIndex).ToUpper())) continue;
                    var prop = propsDictionary[dr.GetName(fieldIndex).ToUpper()];

                    if (prop == null || !prop.CanWrite) continue;
                    var value = dr.GetValue(fieldIndex);
                    prop.SetValue(item, value == DBNull.Value ? null : value, null);
                }
                list.Add(item);
            }
            return list;
        }

        public static List<T> ToList<T>(this DataTable table) where T : new()
        {
            IList<PropertyInfo> properties = typeof(T).GetProperties().ToList();
            var result = new List<T>();
            foreach (DataRow row in table.Rows)
            {
                result.Add(CreateItemFromRow<T>(row, properties));
            }

            return result;
        }

        public static T FirstOrDefault<T>(this DataTable table) where T : new()
        {
            IList<PropertyInfo> properties = typeof(T).GetProperties().ToList();
            T item = new T();
            // An empty table yields a freshly constructed T, so the result is never null even for
            // reference types.
            if (table.Rows.Count > 0)
            {
                item = CreateItemFromRow<T>(table.Rows[0], properties);
            }
            return item;
        }

        private static T CreateItemFromRow<T>(DataRow row, IList<PropertyInfo> properties) where T : new()
        {
            T item = new T();

            // Every property of T needs a same-named column in the row, since indexing a DataRow
            // by a missing name throws. DayOfWeek properties are parsed from the column's text,
            // e.g. "Monday" or "1".
            foreach (var property in properties)
            {
                if (property.PropertyType == typeof(DayOfWeek))
                {
                    DayOfWeek day = (DayOfWeek)Enum.Parse(typeof(DayOfWeek), row[property.Name].ToString());
                    property.SetValue(item, day, null);
                }
                else
                {
                    property.SetValue(item, row[property.Name] == DBNull.Value ? null : row[property.Name], null);
                }
            }
            return item;
        }
    }
}
