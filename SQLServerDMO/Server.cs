/*
 * Holds the connection settings for one SQL Server instance and, through SQL-DMO, connects to it
 * and lists its databases as Database wrappers. Callers set ServerName, UserID and Password, then
 * call Connect before reading Databases, since that list is read from the connected SQL-DMO server
 * object; DisConnect closes the connection. DbName, when set, narrows Databases to the database
 * with that exact name.
 */
using System;
using System.Collections.Generic;

namespace SQLServerDMO
{
    /// <summary>
    /// 服务器
    /// </summary>
    public class Server : IServer.IServer
    {
        #region 属性

        private string m_GUID;//服务器的唯一标识符
        private string m_ServerName;//机器名\服务器名(IP)
        private string m_UserID;//用户名
        private string m_Password;//密码
        private string m_DbName;
        /// <summary>
        /// Plain flag set by callers; neither Connect nor DisConnect in this class changes it.
        /// </summary>
        private bool m_IsConnected = false;
        private SQLDMO.SQLServer m_Server = new SQLDMO.SQLServerClass();

        /// <summary>
        /// 全局唯一标识符
        /// </summary>
        public string GUID
        {
            get { return m_GUID; }
            set { m_GUID = value; }
        }

        /// <summary>
        /// 机器名\服务器名(IP)
        /// </summary>
        public string ServerName
        {
            get { return m_ServerName; }
            set { m_ServerName = value; }
        }

        /// <summary>
        /// 用户名
        /// </summary>
        public string UserID
        {
            get { return m_UserID; }
            set { m_UserID = value; }
        }

        /// <summary>
        /// 密码
        /// </summary>
        public string Password
        {
            get { return m_Password; }
            set { m_Password = value; }
        }

        /// <summary>
        /// 数据库名
        /// </summary>
        public string DbName
        {
            get { return m_DbName; }
            set { m_DbName = value; }
        }

        /// <summary>
        /// 判断是否已连接成功
        /// </summary>
        public bool IsConnected
        {
            get { return m_IsConnected; }
            set { m_IsConnected = value; }
        }

        /// <summary>
        /// 获取服务器上所有数据库
        /// </summary>
        public List<IServer.IDatabase> Databases
        {
            get
            {
                // A new list is built on each read, unlike the reused lists in Database and Table,
                // so results returned earlier stay unchanged.
                List<IServer.IDatabase> mydbs = new List<IServer.IDatabase>();

                // A null or empty DbName returns every database on the server; otherwise only the
                // database whose name matches exactly (case-sensitive string comparison) is
                // returned, so a name that differs only in case yields an empty list.
                if (string.IsNullOrEmpty(m_DbName))
                {
                    foreach (SQLDMO.Database db in m_Server.Databases)
                    {
                        Database mydb = new Database();
                        mydb.InnerDatabase = db;

                        mydbs.Add(mydb);
                    }
                }
                else
                {
                    foreach (SQLDMO.Database db in m_Server.Databases)
                    {
                        if (m_DbName == db.Name)
                        {
                            Database mydb = new Database();
                            mydb.InnerDatabase = db;
                            mydbs.Add(mydb);
                        }
                    }
                }

                return mydbs;
            }
        }

        #endregion

        #region 方法

        /// <summary>
        /// 构造方法.
        /// </summary>
        public Server()
        {
            try
            {
                // Each Server gets a fresh GUID string at construction, so two instances with
                // identical settings still differ by GUID.
                m_GUID = Guid.NewGuid().ToString();
            }
            catch
            {
                throw new Exception();
            }
        }

        /// <summary>
        /// 连接Sqlserver
        /// </summary>
        public void Connect()
        {
            try
            {
                // ServerName, UserID and Password must be set before this call; any failure
                // surfaces to the caller as a general Exception.
                m_Server.Connect(m_ServerName, m_UserID, m_Password);
            }
            catch
            {
                throw new Exception();
            }
        }

        public void DisConnect()
        {
            m_Server.DisConnect();
        }

        #endregion
    }
}
