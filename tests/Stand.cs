using System;
using System.Linq;
using SQLServerADO;

namespace Tests
{
    /// <summary>
    /// Reaches the SQL Server stand-in that tests/run.sh starts, named by SQLSERVER, SQLUSER and SQLPASSWORD.
    /// </summary>
    static class Stand
    {
        public static string ServerName = Environment.GetEnvironmentVariable("SQLSERVER");
        public static string UserID = Environment.GetEnvironmentVariable("SQLUSER");
        public static string Password = Environment.GetEnvironmentVariable("SQLPASSWORD");

        public static Server Server(string dbName)
        {
            Server server = new Server();
            server.ServerName = ServerName;
            server.UserID = UserID;
            server.Password = Password;
            server.DbName = dbName;
            return server;
        }

        public static string ConnectString(string database)
        {
            return "Server=" + ServerName + ";User id=" + UserID + ";Pwd=" + Password + ";Database=" + database;
        }

        /// <summary>
        /// Creates a new database, runs the statements in it and returns it as the program lists it.
        /// </summary>
        public static Database Database(params string[] statements)
        {
            string name = "db" + Guid.NewGuid().ToString("N");
            SQLServerDAL.DbHelperSQL.ExecuteSql(ConnectString("master"), "create database " + name);
            foreach (string sql in statements)
                SQLServerDAL.DbHelperSQL.ExecuteSql(ConnectString(name), sql);
            return (Database)Server(null).Databases.Single(d => d.Name == name);
        }
    }
}
