/*
 * Wraps one SQL-DMO user table for IServer, exposing its name, owner, creation date and columns;
 * Database.Tables creates each instance and injects the real table through InnerTable.
 */
using System;
using System.Data;
using System.Collections.Generic;

namespace SQLServerDMO
{
    public class Table:IServer.ITable
    {
        private SQLDMO.Table m_InnerTable = new SQLDMO.TableClass();
        private List<IServer.IColumn> m_Columns = new List<IServer.IColumn>();

        public string Name
        {
            get { return m_InnerTable.Name; }
            // Setting Name renames the wrapped SQL-DMO table object itself.
            set { m_InnerTable.Name = value; }
        }

        public string Owner
        {
            get { return m_InnerTable.Owner; }
            set { }
        }

        public string CreateDate
        {
            get {return m_InnerTable.CreateDate; }
            set { }
        }

        public SQLDMO.Table InnerTable
        {
            set { m_InnerTable = value; }
        }

        public List<IServer.IColumn> Columns
        {
            get 
            { 
                // The same list instance is cleared and refilled on every read, so a list returned
                // earlier reflects the latest read, and each Column wraps the live SQL-DMO column.
                m_Columns.Clear();
                foreach (SQLDMO.Column c in m_InnerTable.Columns)
                {
                    Column column=new Column();
                    column.InnerColumn=c;
                    m_Columns.Add(column);
                }
                return m_Columns;
            }
        }

        public System.Data.DataTable UserData()
        {
            return new System.Data.DataTable();
        }

        public string SelectSql()
        {

            return "your string";
        }

        public string UpdateSql()
        {

            return "your String";
        }

        public string CreateSql()
        {
            return "your String";
        }

        public void Delete()
        {

        }
    }
}
