/*
 * Holds one view as name, owner, creation date and definition text. Database.Views fills one per
 * catalog row, with Owner fixed to dbo and Text taken from the module definition. The class itself
 * does no database work.
 */
namespace SQLServerADO
{
    public class View : IServer.IView
    {
        string m_Name;

        string m_Owner;

        string m_CreateDate;

        string m_Text;

        #region IView 成员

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

        public string Owner
        {
            get
            {
                return m_Owner;
            }
            set
            {
                m_Owner = value;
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


        public string Text
        {
            get
            {
                return m_Text;
            }
            set
            {
                m_Text = value;
            }
        }
        #endregion
    }
}
