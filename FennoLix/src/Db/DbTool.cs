/*
 * Builds SQL text for SQLite tables from an object's properties or a DataTable's columns, and runs
 * it through SQLiteHelper. Inserts and updates pass every value as a string parameter. Table names
 * and where clauses are joined into the SQL text as they are given. The write methods return true
 * only when SQLiteHelper reports more than zero affected rows. The generic Select methods map
 * result rows onto T the same way DataConvert.TableToList does, matching column names to property
 * names.
 */
using FennoLix.ErrLog;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media.Effects;
using System.Data.SQLite;

namespace FennoLix.Db
{
    public class DbTool
    {
        public static bool Insert<T>(string tableName, T pro) where T : class,new()
        {
            Type type = typeof(T);
            // Every property of T becomes a column and a parameter, so a T with Id and Name
            // produces "INSERT INTO t(Id,Name) VALUES (@Id,@Name);".
            string strSql = "INSERT INTO " + tableName + "(";
            string strPSql = ") VALUES (";
            SQLiteParameter[] ps = new SQLiteParameter[type.GetProperties().Count()];
            int i = 0;
            foreach (PropertyInfo protype in type.GetProperties())
            {
                strSql += protype.Name + ",";
                // A null property becomes "". Any other value is sent as its ToString() text, so
                // numbers and dates reach the database as strings.
                string value = protype.GetValue(pro, null) == null ? "" : protype.GetValue(pro, null).ToString();
                 strPSql += "@"+protype.Name + ",";
                ps[i] = new SQLiteParameter("@"+protype.Name, value);
                i++;
            }
            // Cuts the trailing comma left by the loop from both the column list and the value
            // list.
            strSql = strSql.Substring(0, strSql.Length - 1);
             strPSql = strPSql.Substring(0, strPSql.Length - 1);
            string totalSql = strSql + strPSql + ");";

            if (SQLiteHelper.ExecuteNonQuery(totalSql, ps) > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static bool Insert<T>(string tableName, List<T> pro) where T : class, new()
        {
            // An empty list counts as success and never touches the database.
            if (pro.Count < 1)
            {
                return true;
            }
            string totalSql = string.Empty;
            Type type = typeof(T);
            int tCount= type.GetProperties().Count();
            // Keeps one parameter slot per property per item; item k's i-th property goes to slot
            // k*tCount+i.
            SQLiteParameter[] ps = new SQLiteParameter[tCount* pro.Count];
            for ( var k = 0; k <pro.Count;k++)
            {
                string strSql = "INSERT INTO " + tableName + "(";
                string strPSql = ") VALUES (";
                int i = 0;
                foreach (PropertyInfo protype in type.GetProperties())
                {
                    strSql += protype.Name + ",";
                    string value = protype.GetValue(pro[k], null) == null ? "" : protype.GetValue(pro[k], null).ToString();
                    // Each parameter name gets the item index as a suffix, so the statements for
                    // items 0 and 1 use @Name0 and @Name1 and can share one parameter array.
                    strPSql += "@" + protype.Name+k.ToString() + ",";
                    ps[k* tCount + i] = new SQLiteParameter("@" + protype.Name+ k.ToString(), value);
                    i++;
                }
                strSql = strSql.Substring(0, strSql.Length - 1);
                strPSql = strPSql.Substring(0, strPSql.Length - 1);
                //新增加的值 每次为一行
                string addSql = strSql + strPSql + ");";
                //组合
                totalSql = totalSql + addSql;
            }
            
            // All the INSERT statements are joined into one string and sent in a single
            // ExecuteNonQuery call with the combined parameters.
            if (SQLiteHelper.ExecuteNonQuery(totalSql, ps) > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static bool Insert(string tableName, System.Data.DataTable datatable)
        {
            // An empty table counts as success and makes no database call.
            if (datatable.Rows.Count < 1)
            {
                return true;
            }
            string totalSql = string.Empty;
            SQLiteParameter[] ps = new SQLiteParameter[datatable.Columns.Count*datatable.Rows.Count];
            for (var k = 0; k < datatable.Rows.Count; k++)
            {
                string strSql = "INSERT INTO " + tableName + "(";
                string strPSql = ") VALUES (";
                for (int i = 0; i < datatable.Columns.Count; i++)
                {
                    strSql += datatable.Columns[i].ColumnName + ",";
                    // A DBNull cell also becomes "", because DBNull.ToString() returns an empty
                    // string.
                    string value = datatable.Rows[k][i] == null ? "" : datatable.Rows[k][i].ToString();
                    // Parameter names are the column name with the row index as a suffix, the same
                    // scheme as the list overload.
                    strPSql += "@" + datatable.Columns[i].ColumnName + k.ToString() + ",";
                    ps[k * datatable.Columns.Count + i] = new SQLiteParameter("@" + datatable.Columns[i].ColumnName+k.ToString(), value);
                }
                strSql = strSql.Substring(0, strSql.Length - 1);
                strPSql = strPSql.Substring(0, strPSql.Length - 1);
                //新增加的值 每次为一行
                string addSql = strSql + strPSql + ");";
                //组合
                totalSql = totalSql + addSql;
            }
            if (SQLiteHelper.ExecuteNonQuery(totalSql, ps) > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static bool Del(string tableName,string id)
        {
            // Deletes by a column named id, whose value is sent as a parameter.
            string totalSql = "DELETE FROM " + tableName + " WHERE id=@id";
            SQLiteParameter[] ps = new SQLiteParameter[] { new SQLiteParameter("@id", id) };
            if (SQLiteHelper.ExecuteNonQuery(totalSql, ps) > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static bool DelBatch(string tableName,string where)
        {
            // The where text is appended as raw SQL and run without parameters, so it must already
            // be a complete, valid condition.
            string totalSql = "DELETE FROM " + tableName + " WHERE "+where;
            if (SQLiteHelper.ExecuteNonQuery(totalSql, System.Data.CommandType.Text) > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static bool Update<T>(string tableName, T pro) where T : class, new()
        {
            string strSql = "UPDATE "+tableName+" SET ";
            string strPSql = " WHERE ";
            Type type = typeof(T);
            SQLiteParameter[] ps = new SQLiteParameter[type.GetProperties().Count()];
            int i = 0;
            foreach (PropertyInfo protype in type.GetProperties())
            {
                string value = protype.GetValue(pro, null) == null ? "" : protype.GetValue(pro, null).ToString();
                // A property named exactly "id" or "Id" supplies the WHERE condition. All other
                // properties are candidates for the SET list.
                if (protype.Name == "id"|| protype.Name == "Id")
                {
                    strPSql += protype.Name +"="+ "@" + protype.Name ;
                }
                else
                {
                    // Null properties are left out of the SET list, so their columns keep their
                    // stored values. For example, {Id=5, Name="a", Note=null} gives "UPDATE t SET
                    // Name=@Name WHERE Id=@Id".
                    if (protype.GetValue(pro, null) != null)
                    {
                        strSql += protype.Name + "=" +"@"+protype.Name + ",";
                    }
                }
                
                // Each property still gets a parameter, even one left out of the SET list.
                ps[i] = new SQLiteParameter("@" + protype.Name, value);
                i++;
            }
            
            // Removes the trailing comma from the SET list before the WHERE part is added.
            strSql = strSql.Substring(0, strSql.Length - 1);
            strSql = strSql + strPSql;
            if (SQLiteHelper.ExecuteNonQuery(strSql, ps) > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static bool Update<T>(string tableName, List<T> list) where T : class, new()
        {
            string totalSql = "";
            Type type = typeof(T);
            SQLiteParameter[] ps = new SQLiteParameter[type.GetProperties().Count()*list.Count];
            // j counts across all items rather than restarting per item, so with three properties
            // item 0 uses suffixes _0 to _2 and item 1 uses _3 to _5. This keeps every name unique
            // in the joined SQL.
            int j = 0;
            for(var k=0;k<list.Count;k++)
            {
                T pro = list[k];
                totalSql = totalSql + "UPDATE " + tableName + " SET ";
                string strPSql = " WHERE ";
                
                foreach (PropertyInfo protype in type.GetProperties())
                {
                    string value = protype.GetValue(pro, null) == null ? "" : protype.GetValue(pro, null).ToString();
                    if (protype.Name == "id" || protype.Name == "Id")
                    {
                        strPSql = strPSql + protype.Name + "=" + "@" + protype.Name+"_"+ j;
                    }
                    else
                    {
                        // This overload skips both null and empty-string values. The single-object
                        // Update skips only null, so an empty string there overwrites the column.
                        if (value !="")
                        {
                            totalSql += protype.Name + "=" + "@" + protype.Name +"_"+ j + ",";
                        }
                    }
                    ps[j] = new SQLiteParameter("@" + protype.Name +"_"+ j, value);
                    j++;
                }
                // Trims the trailing comma of this item's SET list before its WHERE clause and the
                // semicolon are added.
                totalSql = totalSql.Substring(0, totalSql.Length - 1);
                totalSql = totalSql + strPSql + ";";
            }
            
            
            // All the UPDATE statements go to the database in one call, and the result reflects
            // the affected-row count SQLiteHelper returns for the whole batch.
            if (SQLiteHelper.ExecuteNonQuery(totalSql, ps) > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static System.Data.DataTable Select(string tableName)
        {
            // Adds an empty-string column named sort in front of all table columns.
            string sql = "SELECT '' as sort,* FROM " + tableName + ";";
            return SQLiteHelper.ExecuteDataTable(sql);
        }

        public static List<T> Select<T>(string tableName) where T : class, new()
        {
            string sql = "SELECT * FROM " + tableName + ";";
            DataTable dt = SQLiteHelper.ExecuteDataTable(sql);
            Type type = typeof(T);
            List<T> list = new List<T>();
            foreach (DataRow row in dt.Rows)
            {
                PropertyInfo[] propertyInfoArr = type.GetProperties();
                T t = new T();
                foreach (var propertyInfo in propertyInfoArr)
                {
                    // Uses the same row-to-object mapping as DataConvert.TableToList, so each
                    // property of T needs a column of the same name.
                    var tableValue = row[propertyInfo.Name];
                    if (tableValue == System.DBNull.Value)
                    {
                        propertyInfo.SetValue(t, propertyInfo.PropertyType == typeof(string) ? "" : null, null);
                    }
                    else
                    {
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

        public static DataTable Select(string tableName,string where)
        {
            string sql = "SELECT  '' as sort,* FROM " + tableName + " WHERE "+ where + ";";
            return SQLiteHelper.ExecuteDataTable(sql);
        }


        public static List<T> Select<T>(string tableName,string where) where T : class, new()
        {
            string sql = "SELECT * FROM " + tableName + " WHERE " + where + ";";
            DataTable dt = SQLiteHelper.ExecuteDataTable(sql);
            Type type = typeof(T);
            List<T> list = new List<T>();
            foreach (DataRow row in dt.Rows)
            {
                PropertyInfo[] propertyInfoArr = type.GetProperties();
                T t = new T();
                foreach (var propertyInfo in propertyInfoArr)
                {
                    var tableValue = row[propertyInfo.Name];
                    // Besides DBNull, this overload also gives the empty treatment to a null cell.
                    if (tableValue == System.DBNull.Value || tableValue==null || tableValue == "")
                    {
                        propertyInfo.SetValue(t, propertyInfo.PropertyType == typeof(string) ? "" : null, null);
                    }
                    else
                    {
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

        public static T SelectModel<T>(string tableName, string where) where T : class, new()
        {
            string sql = "SELECT * FROM " + tableName + " WHERE " + where + ";";
            DataTable dt = SQLiteHelper.ExecuteDataTable(sql);
            // Returns null (the default for a class T) when the query gives no table or no rows.
            if (dt == null||dt.Rows.Count<1)
            {
                return default(T);
            }
            Type type = typeof(T);
            T t = new T();
            // Only the first row is mapped. Any further matches are ignored.
            DataRow row = dt.Rows[0];
                PropertyInfo[] propertyInfoArr = type.GetProperties();
                foreach (var propertyInfo in propertyInfoArr)
                {
                    var tableValue = row[propertyInfo.Name];
                    if (tableValue == System.DBNull.Value || tableValue == null || tableValue == "")
                    {
                        propertyInfo.SetValue(t, propertyInfo.PropertyType == typeof(string) ? "" : null, null);
                    }
                    else
                    {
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

            return t;
        }

        public static DataTable Select(string tableName, string strColumns, string strWhere, string strOrder, int pageSize, int currentIndex, out int recordOut)
        {
            // Passes all arguments unchanged to SQLiteHelper.SelectPaging, which sets recordOut.
            return SQLiteHelper.SelectPaging(tableName, strColumns, strWhere, strOrder, pageSize, currentIndex, out recordOut);
        }
    }
}
