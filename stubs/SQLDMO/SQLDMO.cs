// Stand-in for SQL-DMO, the Windows COM library (SQL Server Distributed Management Objects) that
// can't be had here. It holds only the members that SQLServerDMO calls; after Connect they read the
// server's catalog through System.Data.SqlClient. An object made with new ...Class() and not yet
// replaced is an empty, unconnected one.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace SQLDMO
{
    public enum SQLDMO_OBJECT_TYPE
    {
        SQLDMOObj_UserTable
    }

    public class SQLServer
    {
        string m_ConnectionString;

        public void Connect(string serverName, string login, string password)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            builder.DataSource = serverName;
            builder.UserID = login;
            builder.Password = password;
            using (SqlConnection connection = new SqlConnection(builder.ConnectionString))
            {
                connection.Open();
            }
            m_ConnectionString = builder.ConnectionString;
        }

        public void DisConnect()
        {
            m_ConnectionString = null;
        }

        public List<Database> Databases
        {
            get
            {
                List<Database> databases = new List<Database>();
                // Each get queries the server again and returns a new zero-based List, whereas
                // SQL-DMO's Databases is a COM collection indexed from 1.
                foreach (DataRow row in Catalog.Query(m_ConnectionString, null, "select name, crdate from sysdatabases order by name", null).Rows)
                {
                    Database database = new DatabaseClass();
                    database.Name = row["name"].ToString();
                    database.CreateDate = row["crdate"].ToString();
                    database.ConnectionString = m_ConnectionString;
                    databases.Add(database);
                }
                return databases;
            }
        }
    }

    public class SQLServerClass : SQLServer { }

    public class Database
    {
        internal string ConnectionString;
        public string Name { get; set; }
        public string CreateDate { get; internal set; }

        public List<Table> Tables
        {
            get
            {
                List<Table> tables = new List<Table>();
                foreach (DataRow row in Catalog.Query(ConnectionString, Name, "select name, crdate from sysobjects where xtype = 'U' order by name", null).Rows)
                {
                    Table table = new TableClass();
                    table.Name = row["name"].ToString();
                    table.CreateDate = row["crdate"].ToString();
                    table.Database = this;
                    tables.Add(table);
                }
                return tables;
            }
        }

        public List<View> Views
        {
            get { return Modules<ViewClass, View>("V"); }
        }

        public List<StoredProcedure> StoredProcedures
        {
            get { return Modules<StoredProcedureClass, StoredProcedure>("P"); }
        }

        List<T> Modules<TClass, T>(string type) where TClass : T, new() where T : Module
        {
            List<T> modules = new List<T>();
            foreach (DataRow row in Catalog.Query(ConnectionString, Name, "select a.name, a.create_date, a.is_ms_shipped, b.definition from sys.objects a join sys.all_sql_modules b on a.object_id = b.object_id where a.type = @name order by a.name", type).Rows)
            {
                T module = new TClass();
                module.Name = row["name"].ToString();
                module.CreateDate = row["create_date"].ToString();
                module.SystemObject = Convert.ToInt32(row["is_ms_shipped"]) == 1;
                module.Text = row["definition"].ToString();
                modules.Add(module);
            }
            return modules;
        }
    }

    public class DatabaseClass : Database { }

    public class Table
    {
        internal Database Database;
        public string Name { get; set; }
        /// <summary>
        /// Always "dbo" in this stub, whoever owns the table; SQL-DMO reports the actual owner.
        /// </summary>
        public string Owner { get { return "dbo"; } }
        public string CreateDate { get; internal set; }
        public SQLDMO_OBJECT_TYPE TypeOf { get { return SQLDMO_OBJECT_TYPE.SQLDMOObj_UserTable; } }

        public List<Column> Columns
        {
            get
            {
                List<Column> columns = new List<Column>();
                if (Database == null)
                    return columns;
                string sql = @"select c.name, t.name as type, c.length, COLUMNPROPERTY(c.id, c.name, 'IsIdentity') as isidentity, c.isnullable, isnull(m.text, '') as dflt,
  (select count(*) from sysindexkeys k join sysindexes i on k.id = i.id and k.indid = i.indid join sysobjects p on p.name = i.name and p.xtype = 'PK' where k.id = c.id and k.colid = c.colid) as inpk
  from syscolumns c join sysobjects o on c.id = o.id left join systypes t on c.xtype = t.xusertype left join syscomments m on c.cdefault = m.id
  where o.name = @name order by c.colorder";
                foreach (DataRow row in Catalog.Query(Database.ConnectionString, Database.Name, sql, Name).Rows)
                {
                    Column column = new ColumnClass();
                    column.Name = row["name"].ToString();
                    column.Datatype = row["type"].ToString();
                    column.Length = Convert.ToInt32(row["length"]);
                    column.Identity = Convert.ToInt32(row["isidentity"]) == 1;
                    column.AllowNulls = Convert.ToInt32(row["isnullable"]) == 1;
                    column.InPrimaryKey = Convert.ToInt32(row["inpk"]) > 0;
                    column.DRIDefault.Text = row["dflt"].ToString();
                    columns.Add(column);
                }
                return columns;
            }
        }
    }

    public class TableClass : Table { }

    /// <summary>
    /// What a view and a stored procedure share.
    /// </summary>
    public class Module
    {
        public string Name { get; set; }
        /// <summary>
        /// Fixed to "dbo" for every view and procedure, where SQL-DMO gives each object's actual
        /// owner.
        /// </summary>
        public string Owner { get { return "dbo"; } }
        public string CreateDate { get; internal set; }
        public string Text { get; internal set; }
        public bool SystemObject { get; internal set; }
    }

    public class View : Module { }

    public class ViewClass : View { }

    public class StoredProcedure : Module { }

    public class StoredProcedureClass : StoredProcedure { }

    public class Column
    {
        DRIDefault m_DRIDefault = new DRIDefault();
        public string Name { get; set; }
        public string Datatype { get; set; }
        public int Length { get; internal set; }
        public bool Identity { get; internal set; }
        public bool AllowNulls { get; internal set; }
        public bool InPrimaryKey { get; internal set; }
        public DRIDefault DRIDefault { get { return m_DRIDefault; } }
    }

    public class ColumnClass : Column { }

    public class DRIDefault
    {
        public string Text { get; set; }
    }

    static class Catalog
    {
        /// <summary>
        /// Runs a catalog query in the named database; an unconnected object gets no rows.
        /// </summary>
        internal static DataTable Query(string connectionString, string database, string sql, string name)
        {
            DataTable dt = new DataTable();
            if (connectionString == null)
                return dt;
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(connectionString);
            if (database != null)
                builder.InitialCatalog = database;
            using (SqlConnection connection = new SqlConnection(builder.ConnectionString))
            {
                SqlDataAdapter sda = new SqlDataAdapter(sql, connection);
                if (name != null)
                    sda.SelectCommand.Parameters.AddWithValue("@name", name);
                sda.Fill(dt);
            }
            return dt;
        }
    }
}
