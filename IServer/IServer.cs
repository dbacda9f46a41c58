/*
 * Declares, as interfaces only, the object model that MainForm and DmoExample walk. An IServer
 * holds connection settings and gives its IDatabase list. Each database lists its ITable, IView
 * and IStoredProcedure objects, and a table lists its IColumn entries. Besides browsing, ITable
 * gives the table's rows as a DataTable and its SELECT, UPDATE and CREATE script text, and can
 * delete the table. Dates and the column flags Identity, AllowNulls and InPrimaryKey are typed as
 * strings.
 */
using System.Collections.Generic;
using System.Data;

namespace IServer
{
    /// <summary>
    /// 数据库服务器。
    /// </summary>
    public interface IServer
    {
        /// <summary>
        /// MainForm uses this value to find the entry it has just saved through ServerListXML.
        /// </summary>
        string GUID { get; set; }
        string ServerName { get; set; }
        string UserID { get; set; }
        string Password { get; set; }
        string DbName { get; set; }
        bool IsConnected { get; set; }
        List<IDatabase> Databases { get; }
        void Connect();
        void DisConnect();
    }

    /// <summary>
    /// 数据库。
    /// </summary>
    public interface IDatabase
    {
        string Name { get; set; }
        string CreateDate { get; set; }
        List<ITable> Tables { get; }
        List<IView> Views { get; }
        List<IStoredProcedure> StoredProcedures { get; }
    }

    /// <summary>
    /// 表。
    /// </summary>
    public interface ITable
    {
        string Name { get; set; }
        string Owner { get; set; }
        string CreateDate { get; set; }
        List<IColumn> Columns { get; }
        DataTable UserData();
        string SelectSql();
        string UpdateSql();
        string CreateSql();
        void Delete();
    }

    /// <summary>
    /// 视图。
    /// </summary>
    public interface IView
    {
        string Name { get; set; }
        string Owner { get; set; }
        string CreateDate { get; set; }
        string Text { get; set; }
    }

    /// <summary>
    /// 存储过程。
    /// </summary>
    public interface IStoredProcedure
    {
        string Name { get; set; }
        string Owner { get; set; }
        string CreateDate { get; set; }
        string Text { get; set; }
    }

    /// <summary>
    /// 字段。
    /// </summary>
    public interface IColumn
    {
        string Name { get; set; }
        string DataType { get; set; }
        int Length { get; set; }
        string Identity { get; set; }
        string AllowNulls { get; set; }
        string Default { get; set; }
        string InPrimaryKey { get; set; }
    }
}
