/*
 * Wraps one SQL-DMO column behind the IServer.IColumn interface and reads its type, name, length,
 * flags and default straight from the wrapped COM object; Table.Columns creates each instance and
 * injects the real column through InnerColumn, which replaces the unattached column object created
 * with the field.
 */
namespace SQLServerDMO
{
    public class Column:IServer.IColumn
    {
        private SQLDMO.Column m_InnerColumn=new SQLDMO.ColumnClass();

        public SQLDMO.Column InnerColumn
        {
            set { m_InnerColumn = value; }
        }

        public string DataType
        {
            get { return m_InnerColumn.Datatype; }
            set { m_InnerColumn.Datatype = value; }
        }

        public string Name
        {
            get { return m_InnerColumn.Name; }
            set { m_InnerColumn.Name = value; }
        }

        public int Length
        {
            get { return m_InnerColumn.Length; }
            set { }
        }

        public string Identity
        {
            // True/false flags here and in AllowNulls and InPrimaryKey are returned as text: a
            // check mark when the flag is true, an empty string when it is false.
            get { return m_InnerColumn.Identity ? "√" : ""; }
            set { }
        }

        public string AllowNulls
        {
            get { return m_InnerColumn.AllowNulls ? "√" : ""; }
            set { }
        }

        public string Default
        {
            get { return m_InnerColumn.DRIDefault.Text; }
            set { }
        }

        public string InPrimaryKey
        {
            get { return m_InnerColumn.InPrimaryKey ? "√" : ""; }
            set { }
        }
    }
}
