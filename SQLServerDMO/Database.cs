/*
 * Wraps one SQL-DMO database and exposes its user tables, non-system views and non-system stored
 * procedures as lists of IServer wrappers. Server.Databases creates each instance and injects the
 * real database through InnerDatabase; until then the field holds a fresh unattached database
 * object. Each list property rebuilds its list from the live SQL-DMO collection on every read.
 */
using System.Collections.Generic;

namespace SQLServerDMO
{
    public class Database:IServer.IDatabase
    {
        #region 属性

        private SQLDMO.Database m_Database = new SQLDMO.DatabaseClass();
        /// <summary>
        /// These lists are reused across reads: each getter clears and refills the same instance,
        /// so a list returned earlier changes when the property is read again.
        /// </summary>
        private List<IServer.ITable> m_Tables = new List<IServer.ITable>();
        private List<IServer.IView> m_Views = new List<IServer.IView>();
        private List<IServer.IStoredProcedure> m_StoredProcedures = new List<IServer.IStoredProcedure>();

        public string Name
        {
            get { return m_Database.Name; }
            set { m_Database.Name = value; }
        }

        public string CreateDate
        {
            get { return m_Database.CreateDate; }
            set { }
        }

        public SQLDMO.Database InnerDatabase
        {
            set { m_Database = value; }
        }

        public List<IServer.ITable> Tables
        {
            get
            {
                m_Tables.Clear();
                foreach (SQLDMO.Table t in m_Database.Tables)
                {
                    // Only user tables are wrapped; system tables are skipped by checking the
                    // object type.
                    if (t.TypeOf == SQLDMO.SQLDMO_OBJECT_TYPE.SQLDMOObj_UserTable)
                    {
                        Table newtable = new Table();
                        newtable.InnerTable = t;
                        m_Tables.Add(newtable);
                    }
                }
                return m_Tables;
            }
        }

        public List<IServer.IView> Views
        {
            get
            {
                m_Views.Clear();
                foreach (SQLDMO.View v in m_Database.Views)
                {
                    
                    // Views and stored procedures are filtered by the SystemObject flag instead of
                    // by object type.
                    if (!v.SystemObject)
                    {
                        View newview = new View();
                        newview.InnerView = v;
                        m_Views.Add(newview);
                    }
                }
                return m_Views;
            }
        }

        public List<IServer.IStoredProcedure> StoredProcedures
        {
            get
            {
                m_StoredProcedures.Clear();
                foreach (SQLDMO.StoredProcedure sp in m_Database.StoredProcedures)
                {

                    if (!sp.SystemObject)
                    {
                        StoredProcedure newsp = new StoredProcedure();
                        newsp.InnerSp = sp;
                        m_StoredProcedures.Add(newsp);
                    }
                }
                return m_StoredProcedures;
            }
        }

        #endregion
    }
}
