/*
 * Represents one user table and builds statements about it from the column metadata that
 * Database.Tables places in TableInfo, one row per column in column order. Columns, SelectSql,
 * UpdateSql and CreateSql read only that DataTable and the names, so TableInfo must be filled
 * first. UserData and Delete reach the database through the Parent's ConnectString. Parent must be
 * set before CreateSql, UserData or Delete, because all three dereference it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;


namespace SQLServerADO
{
    public class Table : IServer.ITable
    {

        #region private ITable 成员
        private Database m_ParentDatabase;

        private string m_Name;

        private string m_CreateDate;

        private string m_Owner;

        private List<IServer.IColumn> m_Columns = new List<IServer.IColumn>();

        /// <summary>
        /// Starts empty with no columns, so Columns returns an empty list until TableInfo is
        /// replaced.
        /// </summary>
        private DataTable m_TableInfo = new DataTable();

        private DataTable m_UserData;
        #endregion
         
        #region public ITable 成员

        public System.Data.DataTable TableInfo
        {
            get
            {
                return m_TableInfo;
            }
            set
            {
                m_TableInfo = value;
            }
        }


        public Database Parent
        {
            get
            {
                return m_ParentDatabase;
            }
            set
            {
                m_ParentDatabase = value;
            }
        }

        public string Name
        {
            get
            {
                return m_Name;
            }
            set
            {
                m_Name = value;
            }
        }

        public string CreateDate
        {
            get
            {
                return m_CreateDate;
            }
            set
            {
                m_CreateDate = value;
            }
        }

        public string Owner
        {
            get
            {
                return m_Owner;
            }
            set
            {
                m_Owner = value;
            }
        }

        public List<IServer.IColumn> Columns
        {
            get
            {
                Column _Column;
                // The list is rebuilt from TableInfo on every read, and the same instance is
                // returned each time.
                m_Columns.Clear();
                foreach (DataRow row in m_TableInfo.Select())
                {
                    _Column = new Column();
                    _Column.Name = row["字段名"].ToString();
                    _Column.DataType = row["类型"].ToString();
                    _Column.Identity = row["标识"].ToString();
                    _Column.InPrimaryKey = row["主键"].ToString();
                    // The cast needs 长度 to hold a boxed int. A DBNull there throws
                    // InvalidCastException.
                    _Column.Length = (int)row["长度"];
                    _Column.AllowNulls = row["允许空"].ToString();
                    _Column.Default = row["默认值"].ToString();
                    m_Columns.Add(_Column);
                }
                return m_Columns;
            }
        }

        public DataTable UserData()
        {
            string sql;
            // Selects every column and row of this table through the helper, using the Parent's
            // connection string. The table name is bracketed by QuoteName.
            sql = @"select * from " + Database.QuoteName(Name);
            return SQLServerDAL.DbHelperSQL.Query(m_ParentDatabase.ConnectString, sql);
        }

        public string SelectSql()
        {
            StringBuilder sql_select = new StringBuilder();
            foreach (DataRow row in m_TableInfo.Select())
            {
                sql_select.Append(",[" + row["字段名"].ToString() + "]");
            }
            // Each column is wrapped in brackets with a leading comma, and Substring drops the
            // first comma. Columns Id and Code in table Orders give Select [Id],[Code] From
            // Orders. The table name is not bracketed here.
            return "Select " + sql_select.ToString().Substring(1, sql_select.ToString().Length - 1) + " From " + m_Name;
        }

        public string UpdateSql()
        {
            StringBuilder sql_update = new StringBuilder();
            // Builds a template rather than a runnable statement: each column is set to txt_ plus
            // its own name, and the where clause is a placeholder.
            sql_update.Append("Update " + m_Name + " set \r\n");
            foreach (DataRow row in m_TableInfo.Select())
            {
                // Every line ends with a comma followed by \r\n, so Length - 3 below points at the
                // last comma.
                sql_update.Append(row["字段名"].ToString() + " = txt_" + row["字段名"].ToString() + ",\r\n");
            }
            // The last assignment keeps no comma before the where clause.
            sql_update.Remove(sql_update.Length - 3, 1);
            sql_update.Append(" where your condition");
            return sql_update.ToString();
        }

        public string CreateSql()
        {
            StringBuilder sql = new StringBuilder();
            string keyColumns = "";
            StringBuilder sql_create = new StringBuilder();
            // The GO lines separate batches for tools that understand them. They are not T-SQL
            // statements.
            sql_create.Append("USE [" + m_ParentDatabase.Name + "]\r\n");
            sql_create.Append("GO\r\n");
            // The header holds the current time, so two calls give different text.
            sql_create.Append("/****** 对象:  Table [dbo].[" + m_Name + "]    脚本日期: " + DateTime.Now.ToString() + " ******/\r\n");
            sql_create.Append("SET ANSI_NULLS ON \r\n");
            sql_create.Append("GO\r\n");
            sql_create.Append("SET QUOTED_IDENTIFIER ON\r\n");
            sql_create.Append("GO\r\n");
            sql_create.Append("SET ANSI_PADDING ON\r\n");
            sql_create.Append("GO\r\n");
            sql_create.Append("CREATE TABLE [dbo].[" + m_Name + "](\r\n");
            //拼接字段
            foreach (DataRow row in m_TableInfo.Select())
            {
                // Identity columns get a fixed IDENTITY(1,1) NOT NULL and skip the size and
                // nullability handling. An int column id becomes [id] [int] IDENTITY(1,1) NOT
                // NULL.
                if (row["标识"].ToString() == "√")
                {
                    sql_create.Append("     [" + row["字段名"].ToString() + "] [" + row["类型"].ToString() + "] IDENTITY(1,1) NOT NULL,\r\n");
                }
                else
                {
                    string _null = string.Empty;
                    if (row["允许空"].ToString() == "√")
                        _null = "NULL";
                    else
                        _null = "NOT NULL";

                    // Only varchar gets the fixed collation. The length is the PRECISION value, so
                    // 50 gives varchar(50); decimal and numeric also get their scale.
                    string size = "";
                    // EndsWith also catches nchar, nvarchar, binary and varbinary, while types
                    // such as int get no size. For decimal, 长度 18 and 小数位数 2 give [decimal](18,2).
                    if (row["类型"].ToString() == "decimal" || row["类型"].ToString() == "numeric")
                        size = "(" + row["长度"].ToString() + "," + row["小数位数"].ToString() + ")";
                    else if (row["类型"].ToString().EndsWith("char") || row["类型"].ToString().EndsWith("binary"))
                        size = "(" + row["长度"].ToString() + ")";
                    if (row["类型"].ToString() == "varchar")
                    {
                        sql_create.Append("     [" + row["字段名"].ToString() + "] [varchar](" + row["长度"].ToString() + ") COLLATE Chinese_PRC_CI_AS " + _null + ",\r\n");
                    }
                    else
                    {
                        sql_create.Append("     [" + row["字段名"].ToString() + "] [" + row["类型"].ToString() + "]" + size + " " + _null + ",\r\n");
                    }
                }

                // Key columns are collected in column order, whichever branch wrote the column
                // line.
                if (row["主键"].ToString() == "√")
                    keyColumns = keyColumns + "[" + row["字段名"].ToString() + "] ASC,";
            }

            //主键
            if (!string.IsNullOrEmpty(keyColumns))
            {
                // The constraint follows the last column line, whose trailing comma separates
                // them. The last comma of keyColumns is cut, so "[Id] ASC,[Code] ASC," is written as
                // "[Id] ASC,[Code] ASC".
                sql.Append("CONSTRAINT [PK_" + m_Name + "] PRIMARY KEY CLUSTERED \r\n");
                sql.Append("(\r\n");
                sql.Append(keyColumns.Substring(0, keyColumns.Length - 1) + "\r\n");
                sql.Append(")WITH (IGNORE_DUP_KEY = OFF) ON [PRIMARY]\r\n");
                sql_create.Append(sql.ToString());
            }

            // Closes the column list opened by CREATE TABLE.
            sql_create.Append(") ON [PRIMARY]\r\n");
            sql_create.Append("GO\r\n");
            sql_create.Append("SET ANSI_PADDING OFF\r\n");

            return sql_create.ToString();
        }

        public void Delete()
        {
            // Drops the table at once, with both the database and table names bracketed, over the
            // Parent's connection string.
            string sql = "use " + Database.QuoteName(m_ParentDatabase.Name) + " drop table " + Database.QuoteName(Name);
            SQLServerDAL.DbHelperSQL.ExecuteSql(m_ParentDatabase.ConnectString, sql);
        }
        #endregion
    }
}
