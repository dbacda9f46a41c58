/*
 * Static helpers that each open their own SqlConnection from the given connection string, run one
 * SQL text and dispose the connection on leaving; exceptions from SqlClient pass to the caller.
 * ExecuteSql gives the affected-row count, Query fills a DataTable, and the out overload gives
 * both from one execution.
 */
using System.Data;
using System.Data.SqlClient;

namespace SQLServerDAL
{
    /// <summary>
    /// SQL Server 数据访问。错误抛给调用者。
    /// </summary>
    public static class DbHelperSQL
    {
        /// <summary>
        /// 执行SQL语句，返回影响的行数。
        /// </summary>
        public static int ExecuteSql(string connectionString, string sql)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                return new SqlCommand(sql, connection).ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 执行查询语句，返回DataTable。
        /// </summary>
        public static DataTable Query(string connectionString, string sql)
        {
            DataTable dt = new DataTable();
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                // Fill opens the closed connection itself and closes it again, so no Open call is
                // needed here.
                new SqlDataAdapter(sql, connection).Fill(dt);
            }
            return dt;
        }

        /// <summary>
        /// 执行SQL语句一次，返回其结果集（没有则为空表）和影响的行数。
        /// </summary>
        public static DataTable Query(string connectionString, string sql, out int recordsAffected)
        {
            DataTable dt = new DataTable();
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                using (SqlDataReader reader = new SqlCommand(sql, connection).ExecuteReader())
                {
                    dt.Load(reader);
                    // Read after Load has consumed the rows; SqlClient gives -1 here for a plain
                    // SELECT.
                    recordsAffected = reader.RecordsAffected;
                }
            }
            return dt;
        }
    }
}
