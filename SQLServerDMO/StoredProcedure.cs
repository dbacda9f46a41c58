/*
 * Wraps one SQL-DMO stored procedure for IServer and reads its name, owner, creation date and
 * definition text from the wrapped object; Database.StoredProcedures injects the real procedure
 * through InnerSp, and only Name writes back to it.
 */
namespace SQLServerDMO
{
    public class StoredProcedure:IServer.IStoredProcedure
    {
        private SQLDMO.StoredProcedure m_InnerSp=new SQLDMO.StoredProcedureClass();

        public SQLDMO.StoredProcedure InnerSp
        {
            set { m_InnerSp = value; }
        }


        public string Name
        {
            get { return m_InnerSp.Name; }
            set { m_InnerSp.Name = value; }
        }


        public string Owner
        {
            get { return m_InnerSp.Owner; }
            set { }
        }


        public string CreateDate
        {
            get { return m_InnerSp.CreateDate; }
            set { }
        }

        public string Text
        {
            get { return m_InnerSp.Text; }
            set { }
        }
    }
}
