/*
 * Converts between DataTable rows and object lists by reflection, pairing each column with the
 * public property of the same name. TableToList builds one new T per row and copies every property
 * value out of its matching column. ToDataTable goes the other way: it makes one column per
 * declared property and then one row per item.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.Reflection;

namespace FennoLix.Data
{
    public static class DataConvert
    {
        public static List<T> TableToList<T>(System.Data.DataTable dt) where T : class, new()
        {
            Type type = typeof(T);
            List<T> list = new List<T>();
            foreach (DataRow row in dt.Rows)
            {
                PropertyInfo[] propertyInfoArr = type.GetProperties();
                T t = new T();
                foreach (var propertyInfo in propertyInfoArr)
                {
                    // The DataRow indexer throws if the table has no column named after a
                    // property, so every public property of T needs a matching column.
                    var tableValue = row[propertyInfo.Name];
                    if (tableValue == System.DBNull.Value)
                    {
                        // A database null becomes "" for string properties and null for all other
                        // properties.
                        propertyInfo.SetValue(t, propertyInfo.PropertyType == typeof(string) ? "" : null, null);
                    }
                    else
                    {
                        // Decimal cells are converted to the property's type, so a decimal 3 read
                        // into an int property is stored as the int 3. Any other value is assigned
                        // as it is, so its runtime type must already fit the property.
                        if (tableValue is decimal)
                        {
                            propertyInfo.SetValue(t, Convert.ChangeType(tableValue, propertyInfo.PropertyType), null);
                        }
                        else
                        {
                            propertyInfo.SetValue(t, tableValue, null);
                        }
                    }
                }
                list.Add(t);
            }

            return list;
        }


        public static DataTable ToDataTable<T>(this IEnumerable<T> _ienu, string _tableName = "tableFromList") where T : new()
        {
            DataTable resultTable = new DataTable(_tableName);

            // DeclaredOnly leaves out inherited properties, so only properties declared on T
            // itself become columns.
            List<System.Reflection.PropertyInfo> propertyInfoList = typeof(T).GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.DeclaredOnly).ToList();

            // A null source, or a T without declared public properties, yields an empty table that
            // carries only the table name.
            if (null == _ienu || null == propertyInfoList || 0 == propertyInfoList.Count)
            {
                return resultTable;
            }

            propertyInfoList.ForEach(p =>
            {
                // Nullable properties get their underlying type as the column type, so an int?
                // property makes an int column.
                resultTable.Columns.Add(p.Name, Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType);
            });

            foreach (T item in _ienu)
            {
                DataRow dr = resultTable.NewRow();
                foreach (var pi in propertyInfoList)
                {
                    // Properties without a getter are skipped, and their cells in the row stay at
                    // the column default.
                    if (pi.GetMethod != null)
                        dr.SetField<object>(pi.Name, pi.GetValue(item));
                }
                resultTable.Rows.Add(dr);
            }
            return resultTable;
        }
    }
}
