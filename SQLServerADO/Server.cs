/*
 * Builds a SQL Server connection from the stored server name, account and password, and lists
 * databases with their creation dates. Reading Databases calls Connect, reads the "Databases"
 * schema collection, then calls DisConnect before turning each row into a Database that carries
 * the same server name and credentials. When DbName is set, only the database with exactly that
 * name is returned, and Connect also uses it as the initial catalog. DisConnect works on the
 * connection created by the most recent Connect on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data;
using IServer;

namespace SQLServerADO
{
    /// <summary>
    /// 实现单个数据库或多个数据库基本信息的显示服务，包括数据库名称、创建日期。
    /// </summary>
    public class Server : IServer.IServer
    {
        #region 变量
        //数据库服务器的GUID
        private string m_GUID;
        //服务器名称
        private string m_ServerName;
        //登陆数据库系统的账户名
        private string m_UserID;
        //数据库系统对应账户名的密码
        private string m_Password;
        //数据库名称
        private string m_DbName;
        //连接状态 true为已连接  false为未连接
        private bool m_IsConnected = false;
        //SqlConnection数据库连接
        private SqlConnection connection;

        #endregion


        #region 连接状态属性

        /// <summary>
        /// 是否已连接 （ 获取 , 设置 ）
        /// </summary>
        public bool IsConnected
        {
            get { return m_IsConnected; }
            set { m_IsConnected = value; }
        }

        #endregion


        #region 属性

        /// <summary>
        /// 自动生成GUID（主键）（ 获取 , 设置 ）
        /// </summary>
        public string GUID
        {
            get { return m_GUID; }
            set { m_GUID = value; }
        }

        /// <summary>
        /// 服务器名称（ 获取 , 设置 ）
        /// </summary>
        public string ServerName
        {
            get { return m_ServerName; }
            set { m_ServerName = value; }
        }

        /// <summary>
        /// 登陆数据库系统的账户（ 获取 , 设置 ）
        /// </summary>
        public string UserID
        {
            get { return m_UserID; }
            set { m_UserID = value; }
        }

        /// <summary>
        /// 数据库系统对应账户的密码（ 获取 , 设置 ）
        /// </summary>
        public string Password
        {
            get { return m_Password; }
            set { m_Password = value; }
        }

        /// <summary>
        /// A non-empty value both narrows the Databases list and becomes the initial catalog in
        /// Connect.
        /// </summary>
        public string DbName
        {
            get { return m_DbName; }
            set { m_DbName = value; }
        }

        /// <summary>
        /// 一个数据实例数据库列表（ 获取 ）
        /// 返回由可访问 SQL Server 实例上所有数据库的相关信息组成的只读 System.Collections.Generic.List&lt;IDatabase&gt;
        /// </summary>
        public System.Collections.Generic.List<IDatabase> Databases
        {
            get
            {
                System.Collections.Generic.List<IDatabase> lstDB = new List<IDatabase>();
                this.Connect();
                DataTable table;
                try
                {
                    // The SqlClient "Databases" collection has one row per database, with
                    // database_name and create_date columns.
                    table = connection.GetSchema("Databases");
                }
                finally
                {
                    // Closing in finally releases the connection even when the schema read throws;
                    // the DataTable stays usable afterwards because it is held in memory.
                    this.DisConnect();
                }
                Database database;

                // A null or empty DbName lists every database on the instance.
                if (string.IsNullOrEmpty(m_DbName))
                {
                    foreach (DataRow rowDatabase in table.Select())
                    {
                        database = new Database();
                        database.Name = rowDatabase["database_name"].ToString();
                        // CreateDate is the cell's string form, so a date is formatted by the
                        // current culture.
                        database.CreateDate = rowDatabase["create_date"].ToString();
                        database.ServerName = m_ServerName;
                        database.UserID = m_UserID;
                        database.Password = m_Password;
                        lstDB.Add(database);
                    }
                }
                else
                {
                    foreach (DataRow rowDatabase in table.Select())
                    {
                        // The string comparison is ordinal and case-sensitive, so a DbName of
                        // "master" does not match a row named "Master".
                        if (rowDatabase["database_name"].ToString() == m_DbName)
                        {
                            database = new Database();
                            database.Name = rowDatabase["database_name"].ToString();
                            database.CreateDate = rowDatabase["create_date"].ToString();
                            database.ServerName = m_ServerName;
                            database.UserID = m_UserID;
                            database.Password = m_Password;
                            lstDB.Add(database);
                        }
                    }
                }
                // A new list is built on every read, and each read opens and closes a connection.
                return lstDB;
            }
        }


        #endregion

        //-- 无参构造函数
        public Server()
        {
            try
            {
                // Each instance gets its own GUID once, at construction.
                m_GUID = Guid.NewGuid().ToString();
            }
            catch
            {
                throw (new Exception());
            }
        }

        //连接数据库
        public void Connect()
        {
            try
            {
                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
                // The builder does not accept null for these properties, so unset fields are
                // passed as empty strings.
                builder.DataSource = m_ServerName ?? string.Empty;
                builder.UserID = m_UserID ?? string.Empty;
                builder.Password = m_Password ?? string.Empty;
                // Without a catalog, the login's default database is used.
                if (!string.IsNullOrEmpty(m_DbName))
                    builder.InitialCatalog = m_DbName;
                builder.Enlist = true;
                builder.Pooling = true;
                // Pooled connections are shared by identical connection strings, up to 300 per
                // pool, and none are kept open in advance.
                builder.MaxPoolSize = 300;
                builder.MinPoolSize = 0;
                // A pooled connection older than 300 seconds is destroyed, not reused, when it is
                // returned to the pool.
                builder.LoadBalanceTimeout = 300;
                // Every call creates a new SqlConnection and replaces the previous reference.
                connection = new SqlConnection(builder.ConnectionString);
                if (connection.State != ConnectionState.Open)
                    connection.Open();

            }
            catch
            {
                throw (new Exception());
            }
        }

        //关闭数据库连接
        public void DisConnect()
        {
            // Close on a pooled connection returns it to the pool rather than ending the session.
            if (connection.State == ConnectionState.Open)
                connection.Close();
        }



    }
}
