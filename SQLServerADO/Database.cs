/*
 * Reads a SQL Server database's catalog and turns it into Table, View and StoredProcedure objects.
 * The server, user, password and database name must be set first. Each of Tables, Views and
 * StoredProcedures then opens its own pooled connection and runs catalog queries prefixed with a
 * use of the bracketed database name. It then rebuilds its cached list from the returned rows.
 * Tables gives each Table its own slice of one shared column-metadata result and a back-reference
 * to this object, which Table later uses through ConnectString and Name.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;

namespace SQLServerADO
{
    /// <summary>
    /// 数据结构
    /// </summary>
    public class Database : IServer.IDatabase
    {

        #region private IDatabase 成员
        /// <summary>
        /// Used both as the Database= value in every connection string and, bracketed by QuoteName,
        /// in every use statement.
        /// </summary>
        string m_Name;

        string m_ServerName;

        string m_UserID;

        string m_Password;

        string m_CreateDate;

        /// <summary>
        /// These three lists are created once, then cleared and refilled on every read of the
        /// matching property. A list a caller already holds therefore changes when that property is
        /// read again.
        /// </summary>
        List<IServer.ITable> m_Tables = new List<IServer.ITable>();

        List<IServer.IView> m_Views = new List<IServer.IView>();

        List<IServer.IStoredProcedure> m_StoredProcedures = new List<IServer.IStoredProcedure>();

        /// <summary>
        /// Write-only. These values are read back only when a connection string is built, so they
        /// must be set before Tables, Views, StoredProcedures or ConnectString are used.
        /// </summary>
        public string Password { set { m_Password = value; } }

        public string ServerName { set { m_ServerName = value; } }

        public string UserID { set { m_UserID = value; } }

        /// <summary>
        /// Wraps an identifier in brackets and doubles any closing bracket inside it, so a]b
        /// becomes [a]]b]. Null is treated as an empty name. Table uses this for its own statements
        /// too.
        /// </summary>
        internal static string QuoteName(string name)
        {
            return "[" + (name ?? string.Empty).Replace("]", "]]") + "]";
        }

        #endregion

        #region public IDatabase 成员
        /// <summary>
        /// The plain form without pooling options. Table passes it to the data helper for UserData
        /// and Delete.
        /// </summary>
        public string ConnectString
        {
            get
            {
                return "Server=" + m_ServerName + ";User id=" + m_UserID + ";Pwd=" + m_Password + ";Database=" + m_Name;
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


        public List<IServer.ITable> Tables
        {
            get
            {
                // Runs two queries on separate connections. One returns every column of every user
                // table, the other the list of user tables. The first result is then split per
                // table.
                string connectionString = "Server=" + m_ServerName + ";User id=" + m_UserID + ";Pwd=" + m_Password + ";Database=" + m_Name + "; Enlist=true;Pooling=true;Max Pool Size=300;Min Pool Size=0;Connection Lifetime=300";
                string sql, sqlTable;
                DataTable dtTable;
                DataTable dt;
                // Returns one row per column, ordered by table name and then column order. The
                // identity, primary key and nullability columns hold '√' or an empty string. 长度
                // comes from PRECISION and 小数位数 from Scale, defaulting to 0. Table reads these
                // aliases by name, so renaming one breaks Columns and CreateSql. A column counts
                // as primary key when some PK object shares the name of an index that contains it.
                sql = @"use " + QuoteName(m_Name) + @" 
  SELECT     
  d.name     N'表名',   
  a.colorder   N'字段序号',   
  a.name   N'字段名', 
  d.crdate N'创建日期',  
  (case   when   COLUMNPROPERTY(   a.id,a.name,'IsIdentity')=1   then '√' else   ''   end)   N'标识',   
  (case   when   (SELECT   count(*)   
  FROM   sysobjects   
  WHERE   (name   in   
                      (SELECT   name   
                    FROM   sysindexes   
                    WHERE   (id   =   a.id)   AND   (indid   in   
                                        (SELECT   indid   
                                      FROM   sysindexkeys   
                                      WHERE   (id   =   a.id)   AND   (colid   in   
                                                          (SELECT   colid   
                                                        FROM   syscolumns   
                                                        WHERE   (id   =   a.id)   AND   (name   =   a.name)))))))   AND   
                (xtype   =   'PK'))>0   then   '√'   else  ''   end)   N'主键',   
  b.name   N'类型',   
  a.length   N'占用字节数',   
  COLUMNPROPERTY(a.id,a.name,'PRECISION')   as   N'长度',   
  isnull(COLUMNPROPERTY(a.id,a.name,'Scale'),0)   as   N'小数位数',   
  (case   when   a.isnullable=1   then '√' else   ''   end)   N'允许空',   
  isnull(e.text,'')   N'默认值',   
  isnull(g.[value],'')   AS   N'字段说明'   
  --into   ##tx   
    
  FROM     syscolumns     a   left   join   systypes   b     
  on     a.xtype=b.xusertype   
  inner   join   sysobjects   d     
  on   a.id=d.id     and     d.xtype='U'   and     d.name<>'dtproperties'   
  left   join   syscomments   e   
  on   a.cdefault=e.id   
  left   join   sys.extended_properties   g   
  on   a.id=g.major_id   AND   a.colid   =   g.minor_id       
  order   by   object_name(a.id),a.colorder ";

                dtTable = new DataTable();
                // The using block closes the connection whether Fill succeeds or throws.
                using (SqlConnection objConn = new SqlConnection(connectionString))
                {
                    try
                    {
                        objConn.Open();
                        SqlDataAdapter sda = new SqlDataAdapter(sql, objConn);
                        sda.Fill(dtTable);

                    }
                    catch (SqlException ex)
                    {
                        // Only the message is carried into the new Exception, so callers cannot
                        // catch SqlException from this property. Views and StoredProcedures do the
                        // same.
                        throw new Exception(ex.Message);
                    }
                }

                //获取表名 
                sqlTable = "use " + QuoteName(m_Name) + " select name,crdate from sysobjects  where xtype='U' and name<>'dtproperties'  group by name,crdate ";

                dt = new DataTable();
                using (SqlConnection objConn = new SqlConnection(connectionString))
                {
                    try
                    {
                        objConn.Open();
                        SqlDataAdapter sda = new SqlDataAdapter(sqlTable, objConn);
                        sda.Fill(dt);
                    }
                    catch (SqlException ex)
                    {
                        throw new Exception(ex.Message);
                    }
                }

                //添加查询出来的结果集
                m_Tables.Clear();
                //循环取出表
                foreach (DataRow row in dt.Select())
                {
                    Table _table = new Table();
                    _table.Name = row["name"].ToString();
                    // Owner is fixed to dbo for every table rather than read from the catalog.
                    _table.Owner = "dbo";
                    _table.CreateDate = row["crdate"].ToString();
                    // Clone copies only the schema, so each table starts with the full set of
                    // metadata columns and no rows.
                    _table.TableInfo = dtTable.Clone();
                    // Table needs this back-reference for UserData, CreateSql and Delete.
                    _table.Parent = this;
                    //查询该表的列信息
                    foreach (DataRow r in dtTable.Select("表名='" + row["name"].ToString().Replace("'", "''") + "'"))
                    {
                        // The filter above doubles single quotes because it is a DataTable
                        // expression. A table named Order'Lines is matched by 表名='Order''Lines'.
                        // Imported rows keep the query's column order, which CreateSql and
                        // SelectSql rely on.
                        _table.TableInfo.ImportRow(r);
                    }
                    m_Tables.Add(_table);
                }
                // Returns the same list instance on every read, freshly refilled.
                return m_Tables;
            }
        }


        public List<IServer.IView> Views
        {
            get
            { 
                string connectionString = "Server=" + m_ServerName + ";User id=" + m_UserID + ";Pwd=" + m_Password + ";Database=" + m_Name + "; Enlist=true;Pooling=true;Max Pool Size=300;Min Pool Size=0;Connection Lifetime=300";

                // Each row pairs a view's name and creation date with its full definition text
                // from sys.all_sql_modules. Rows come back sorted by name.
                string sqlView = "use " + QuoteName(m_Name) + @"
select   a.name,a.create_date, c.definition
  from   sys.objects   a   
  join   sys.all_views   b  on   a.object_id=b.object_id   
  join   sys.all_sql_modules c on a.object_id = c.object_id
  order   by   a.name";
                DataTable dtView = new DataTable();

                using (SqlConnection objConn = new SqlConnection(connectionString))
                {
                    try
                    {
                        objConn.Open();
                        SqlDataAdapter sda = new SqlDataAdapter(sqlView, objConn);
                        sda.Fill(dtView);

                    }
                    catch (SqlException ex)
                    {
                        throw new Exception(ex.Message);
                    }
                }

                // Clearing first keeps views from earlier reads from piling up in the shared list.
                m_Views.Clear();
                foreach (DataRow row in dtView.Select())
                {
                    View _view = new View();
                    _view.Name = row["name"].ToString();
                    _view.Owner = "dbo";
                    _view.CreateDate = row["create_date"].ToString();
                    _view.Text = row["definition"].ToString();
                    m_Views.Add(_view);
                }
                return m_Views;
            }
        }

        public List<IServer.IStoredProcedure> StoredProcedures
        {
            get
            {
                // Create connection string
                string connectionString = "Server=" + m_ServerName + ";User id=" + m_UserID + ";Pwd=" + m_Password + ";Database=" + m_Name 
                    + "; Enlist=true;Pooling=true;Max Pool Size=300;Min Pool Size=0;Connection Lifetime=300";

                // Create StoreProcedure DataTable
                DataTable dtSp = new DataTable();
                // Type 'P' limits the result to SQL stored procedures. Each definition becomes the
                // procedure's Text.
                string spSql = "use " + QuoteName(m_Name) + @"
  select   a.name,a.create_date, b.definition 
  from   sys.objects   a   join   sys.all_sql_modules   b   
  on   a.object_id=b.object_id   
  where   a.type='P'   
  order   by   a.name";
                using (SqlConnection objConn = new SqlConnection(connectionString))
                {
                    try
                    {
                        objConn.Open();
                        SqlDataAdapter sda = new SqlDataAdapter(spSql, objConn);
                        sda.Fill(dtSp);
                    }
                    catch (SqlException ex)
                    {
                        throw new Exception(ex.Message);
                    }
                }

                m_StoredProcedures.Clear();
                foreach (DataRow row in dtSp.Select())
                {
                    StoredProcedure _storedProcedure = new StoredProcedure();
                    _storedProcedure.Name = row["name"].ToString();
                    _storedProcedure.Owner = "dbo";
                    _storedProcedure.CreateDate = row["create_date"].ToString();
                    _storedProcedure.Text = row["definition"].ToString();
                    m_StoredProcedures.Add(_storedProcedure);
                }

                return m_StoredProcedures;
            }

        }
        #endregion

    }
}
