/*
 * Holds one stored procedure as plain strings: name, owner, creation date and definition text,
 * with no validation. Database.StoredProcedures creates one per catalog row, setting Owner to dbo
 * and CreateDate to create_date as text. Nothing here talks to the database.
 */
namespace SQLServerADO
{
    public class StoredProcedure : IServer.IStoredProcedure
    {
        #region private IStoredProcedure 成员

        string m_Name;

        string m_Owner;

        string m_CreateDate;

        /// <summary>
        /// Holds the whole definition as returned by sys.all_sql_modules.
        /// </summary>
        string m_Text;
        #endregion

        #region public IStoredProcedure 成员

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
