using System;
using System.Data;
using System.Data.SQLite;
using System.IO;

namespace FennoLix.Db
{
    /// <summary>
    /// The local store: data/local.db under the program's base directory, made on first use.
    /// </summary>
    public class SQLiteHelper
    {
        /// <summary>
        /// Runs on every call, so the data folder is made again if it was removed while the program
        /// runs. SQLite itself creates local.db on the first open.
        /// </summary>
        private static string getConnectionString()
        {
            string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            return "Data Source=" + Path.Combine(dir, "local.db");
        }

        public static int ExecuteNonQuery(string sql, SQLiteParameter[] ps)
        {
            return ExecuteNonQuery(sql, ps, CommandType.Text);
        }

        public static int ExecuteNonQuery(string sql, CommandType type)
        {
            return ExecuteNonQuery(sql, null, type);
        }

        private static int ExecuteNonQuery(string sql, SQLiteParameter[] ps, CommandType type)
        {
            // Each call opens its own connection and the using blocks close it, so no connection
            // or transaction spans two calls.
            using (SQLiteConnection conn = new SQLiteConnection(getConnectionString()))
            using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
            {
                cmd.CommandType = type;
                if (ps != null)
                {
                    cmd.Parameters.AddRange(ps);
                }
                conn.Open();
                return cmd.ExecuteNonQuery();
            }
        }

        public static DataTable ExecuteDataTable(string sql)
        {
            return ExecuteDataTable(sql, null);
        }

        /// <summary>
        /// There is no Open call because the adapter's Fill opens the closed connection itself and
        /// closes it again afterwards.
        /// </summary>
        private static DataTable ExecuteDataTable(string sql, SQLiteParameter[] ps)
        {
            using (SQLiteConnection conn = new SQLiteConnection(getConnectionString()))
            using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
            using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(cmd))
            {
                if (ps != null)
                {
                    cmd.Parameters.AddRange(ps);
                }
                DataTable dt = new DataTable();
                adapter.Fill(dt);
                return dt;
            }
        }

        /// <summary>
        /// Page currentIndex (from 1) of pageSize rows; recordOut is the count of all matching rows.
        /// </summary>
        public static DataTable SelectPaging(string tableName, string strColumns, string strWhere, string strOrder, int pageSize, int currentIndex, out int recordOut)
        {
            string where = String.IsNullOrEmpty(strWhere) ? "" : " WHERE " + strWhere;
            string order = String.IsNullOrEmpty(strOrder) ? "" : " ORDER BY " + strOrder;
            // The count uses the same WHERE but no ORDER BY or LIMIT, so recordOut counts every
            // matching row, not just this page.
            recordOut = Convert.ToInt32(ExecuteDataTable("SELECT COUNT(*) FROM " + tableName + where).Rows[0][0]);
            string sql = "SELECT " + strColumns + " FROM " + tableName + where + order + " LIMIT @pageSize OFFSET @offset";
            // The offset skips the earlier pages. Page 3 with pageSize 20 gives OFFSET 40, which
            // returns rows 41 to 60.
            return ExecuteDataTable(sql, new SQLiteParameter[] { new SQLiteParameter("@pageSize", pageSize), new SQLiteParameter("@offset", (currentIndex - 1) * pageSize) });
        }
    }
}
