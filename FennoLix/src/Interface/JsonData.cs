/*
 * Converts JSON text, or data already deserialized into dictionaries and arrays, into ADO.NET
 * DataSet and DataTable objects. The string overloads parse with JavaScriptSerializer and then
 * walk the resulting dictionaries and lists; the dynamic overloads take such structures directly
 * and read them as key/value pairs. Apart from the string ToDataSet, the table builders make one
 * pass to collect columns and a second pass to fill rows, so a key that appears in any record
 * becomes a column. The methods share no state and can be called in any order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;
using System.Data;
using System.Web;

namespace FennoLix.Interface
{
    /// <summary>
    /// Json字符串 与 DataSet，DataTable，Json动态对象互换
    /// </summary>
    public class JsonData
    {
        /// <summary>
        /// Json 字符串转换为DataSet 
        /// 底层方法，最灵活
        /// </summary>
        public static DataSet ToDataSet(string json)
        {
            // Wrapping the input in brackets makes a single object, or several comma-separated
            // objects, deserialize as one ArrayList; each element then gives one resTable row.
            json = "[" + json + "]";
            var dataset = new DataSet();
            var dtPage = new DataTable("resTable");
            var dt = new DataTable("dataTable");
            try
            {
                // Raising MaxJsonLength to Int32.MaxValue keeps large payloads from being rejected
                // by the serializer's default length limit.
                var jss = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
                var listmap = jss.Deserialize<ArrayList>(json);
                if (listmap.Count > 0)
                {
                    // Each element is cast to Dictionary<string, object>, so a top-level element
                    // that is an array or a scalar throws InvalidCastException here.
                    foreach (Dictionary<string, object> map in listmap)
                    {
                        // An object with no keys ends the method at once and returns a DataSet
                        // with neither table, because the tables are added only after the loop.
                        if (map.Keys.Count() == 0)
                        {
                            return dataset;
                        }
                        // This branch runs while dataTable has no columns, so it runs once when
                        // the first object carries a data or rows payload; "data" and "rows" are
                        // reserved for record payloads and every other key becomes a resTable
                        // column.
                        if (dt.Columns.Count == 0)
                        {
                            foreach (var item in map.Keys)
                            {
                                if (item != "data" && item != "rows")
                                {
                                    // The column type is taken from the first value's runtime
                                    // type, but the cells below are filled with ToString() text. A
                                    // null value gets an object column and stays DBNull.
                                    dtPage.Columns.Add(item, map[item] == null ? typeof(object) : map[item].GetType());
                                }
                                else
                                {
                                    // JavaScriptSerializer returns a nested JSON object as
                                    // Dictionary<string, object> and an array as ArrayList;
                                    // comparing the ToString text with the generic type name tells
                                    // a single record apart from a list of records.
                                    if (map[item].ToString() == "System.Collections.Generic.Dictionary`2[System.String,System.Object]")
                                    {
                                        var record = map[item] as Dictionary<string, object>;
                                        foreach (var items in record.Keys)
                                        {
                                            // A single-record payload gets one object-typed column
                                            // per key, so its values are stored unconverted.
                                            dt.Columns.Add(items, typeof(object));
                                        }
                                    }
                                    else
                                    {
                                        var list = map[item] as ArrayList;

                                        // Only the first record sets the record columns. A key
                                        // that shows up only in a later record throws when it is
                                        // assigned further down. The columns hold each value as it
                                        // is, so nulls and fields of mixed types are kept.
                                        foreach (Dictionary<string, object> record in list)
                                        {
                                            foreach (var d in record.Keys)
                                            {
                                                dt.Columns.Add(d, typeof(object));
                                            }
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        // Each top-level object adds exactly one resTable row, which holds that
                        // object's non-payload values as text.
                        var row = dtPage.NewRow();
                        foreach (var item in map.Keys)
                        {
                            if (item != "data" && item != "rows")
                            {
                                row[item] = map[item] == null ? null : map[item].ToString();
                            }
                        }
                        dtPage.Rows.Add(row);
                        // Payload records from every top-level object go into the same dataTable,
                        // so two objects with three records each give six rows.
                        foreach (var item in map.Keys)
                        {
                            if (item == "data" || item == "rows")
                            {
                                if (map[item].ToString() == "System.Collections.Generic.Dictionary`2[System.String,System.Object]")
                                {
                                    var record = map[item] as Dictionary<string, object>;
                                    var dr = dt.NewRow();

                                    foreach (var items in record.Keys)
                                    {
                                        // Nested objects or arrays inside a record are stored as
                                        // the Dictionary or ArrayList itself.
                                        dr[items] = record[items];
                                    }
                                    dt.Rows.Add(dr);
                                }
                                else
                                {
                                    var list = map[item] as ArrayList;

                                    foreach (Dictionary<string, object> record in list)
                                    {
                                        var dr = dt.NewRow();

                                        foreach (var d in record.Keys)
                                        {
                                            dr[d] = record[d];
                                        }
                                        dt.Rows.Add(dr);
                                    }
                                }
                            }
                        }
                    }
                }
                // Empty input becomes "[]", so the loop is skipped and both tables come back
                // empty, with resTable at index 0 and dataTable at index 1.
                dataset.Tables.Add(dtPage);
                dataset.Tables.Add(dt);
                return dataset;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Json动态对象转换为DataSet 
        /// </summary>
        public static DataSet ToDataSet(dynamic dyna)
        {
            // dyna must support string indexing for "total" and "list", as a Dictionary from
            // JavaScriptSerializer does; the result holds the table "total" with one row, followed
            // by the table "list".
            var ds = new DataSet();
            //STEP 1: Convert the "total" to a DataTable with one DataRow
            var total = new DataTable();
            total.TableName = "total";
            // Columns added by name only are string-typed.
            total.Columns.Add("total");
            var totalRow = total.NewRow();
            totalRow["total"] = dyna["total"];
            total.Rows.Add(totalRow);
            ds.Tables.Add(total);
            //STEP 2: Convert the "List<rows>" to DataColumn of DataTable
            var dt = new DataTable();
            dt.TableName = "list";
            // Collecting the union of keys across all records first lets the fill pass assign any
            // key without failing; for [{a:1},{a:2,b:3}] the columns are a and b, and the first
            // row's b stays DBNull.
            foreach (var dict in dyna["list"])
            {
                foreach (var d in dict)
                {
                    if (!dt.Columns.Contains(d.Key))
                        dt.Columns.Add(d.Key);
                }
            }
            //STEP 3: Convert the "List<rows>" to DataRows of DataTable
            foreach (var dict in dyna["list"])
            {
                var dr = dt.NewRow();
                foreach (var d in dict)
                {
                    dr[d.Key] = d.Value;
                }
                dt.Rows.Add(dr);
            }
            ds.Tables.Add(dt);
            return ds;
        }

        /// <summary>
        /// Json 字符串转换为DataTable数据集合 
        /// </summary>
        public static DataTable ToDataTabel(string str)
        {
            var serializer = new JavaScriptSerializer();
            // For a JSON array of objects this yields an object[] of Dictionary<string, object>;
            // dynamic enumeration then gives each record's key/value pairs.
            dynamic rows = serializer.Deserialize<object>(str);

            var tb = new DataTable();
            foreach (var row in rows) // One record
            {
                foreach (var item in row)
                {
                    // Columns follow the same union rule as the "list" table in ToDataSet, and
                    // every column is string-typed.
                    if (!tb.Columns.Contains(item.Key))
                    {
                        tb.Columns.Add(item.Key);
                    }
                }
            }

            foreach (var row in rows) // One record
            {
                var dr = tb.NewRow();
                foreach (var item in row)
                {
                    // Keys missing from a record leave that cell DBNull.
                    dr[item.Key] = item.Value;
                }
                tb.Rows.Add(dr);
            }

            return tb;
        }


        /// <summary>
        /// Json动态对象转换为DataTable数据集合 
        /// </summary>
        public static DataTable ToDataTabel(dynamic dyna)
        {
            var dt = new DataTable();
            // Does the same two-pass build on records that are already parsed, enumerating dyna
            // twice, so dyna must be re-enumerable.
            foreach (var row in dyna) // One record
            {
                foreach (var item in row)
                {
                    if (!dt.Columns.Contains(item.Key))
                    {
                        dt.Columns.Add(item.Key);
                    }
                }
            }

            foreach (var row in dyna) // One record
            {
                var dr = dt.NewRow();
                foreach (var item in row)
                {
                    dr[item.Key] = item.Value;
                }
                dt.Rows.Add(dr);
            }
            return dt;
        }

        /// <summary>
        /// Treats dyna as a single record, a sequence of key/value pairs such as one
        /// Dictionary&lt;string, object&gt;, and returns a table with one string-typed column per
        /// key.
        /// </summary>
        public static DataTable ToDataTabelOneRow(dynamic dyna)
        {
            var dt = new DataTable();
            foreach (var item in dyna)
            {
                if (!dt.Columns.Contains(item.Key))
                {
                    dt.Columns.Add(item.Key);
                }
            }
            // Exactly one row is added even for an empty record, which gives a one-row table with
            // no columns.
            var dr = dt.NewRow();
            foreach (var item in dyna)
            {
                dr[item.Key] = item.Value;
            }
            dt.Rows.Add(dr);
            return dt;
        }
    }
}
