/*
 * Console example that connects through SQLServerDMO.Server with the command-line settings, then
 * prints each database with its tables and their columns, followed by its views and stored
 * procedures with their text, and disconnects. A failed Connect prints one line and ends the
 * program before anything is listed.
 */
using System;
using IServer;

namespace DmoExample
{
    /// <summary>
    /// 通过SQLServerDMO列出服务器上的数据库：DmoExample 服务器名 登录名 密码 [数据库名]
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            SQLServerDMO.Server server = new SQLServerDMO.Server();
            // With fewer than three arguments the program ends here with an
            // IndexOutOfRangeException, before any connection is made; a missing fourth argument
            // leaves DbName null.
            server.ServerName = args[0];
            server.UserID = args[1];
            server.Password = args[2];
            server.DbName = args.Length > 3 ? args[3] : null;
            try
            {
                server.Connect();
            }
            catch
            {
                Console.WriteLine("连接服务器失败。");
                return;
            }
            foreach (IDatabase database in server.Databases)
            {
                Console.WriteLine("数据库 " + database.Name + " " + database.CreateDate);
                foreach (ITable table in database.Tables)
                {
                    Console.WriteLine("  表 " + table.Name);
                    foreach (IColumn column in table.Columns)
                        Console.WriteLine("    " + column.Name + " " + column.DataType + "(" + column.Length + ") 标识:" + column.Identity
                            + " 允许空:" + column.AllowNulls + " 默认值:" + column.Default + " 主键:" + column.InPrimaryKey);
                }
                foreach (IView view in database.Views)
                    Console.WriteLine("  视图 " + view.Name + ": " + view.Text);
                foreach (IStoredProcedure procedure in database.StoredProcedures)
                    Console.WriteLine("  存储过程 " + procedure.Name + ": " + procedure.Text);
            }
            server.DisConnect();
        }
    }
}
