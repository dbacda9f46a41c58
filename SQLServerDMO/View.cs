/*
 * Wraps one SQL-DMO view for IServer and reads its name, owner, creation date and definition text
 * from the wrapped object; Database.Views injects the real view through InnerView, and only Name
 * writes back to it.
 */
namespace SQLServerDMO
{
    public class View:IServer.IView
    {
        private SQLDMO.View m_InnerView=new SQLDMO.ViewClass();

        public SQLDMO.View InnerView
        {
            set { m_InnerView = value; }
        }


        public string Name
        {
            get { return m_InnerView.Name; }
            set { m_InnerView.Name = value; }
        }


        public string Owner
        {
            get { return m_InnerView.Owner; }
            set { }
        }


        public string CreateDate
        {
            get { return m_InnerView.CreateDate; }
            set { }
        }

        public string Text
        {
            get { return m_InnerView.Text; }
            set { }
        }
    }
}
