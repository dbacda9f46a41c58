/*
 * Holds one column's description as plain values: its name, type name, length and the string flags
 * for identity, nullability, default and primary-key membership. Table.Columns creates one of
 * these for each metadata row it reads. Nothing here touches the database or checks the values.
 */
namespace SQLServerADO
{
    public class Column : IServer.IColumn
    {
        #region private IColumn 成员


        private string m_Name;

        private string m_DataType;

        private string m_Identity;

        private string m_AllowNulls;

        private string m_Default;

        /// <summary>
        /// Filled from the 长度 column, which the metadata query takes from COLUMNPROPERTY PRECISION
        /// rather than from the stored byte count.
        /// </summary>
        private int m_length;

        /// <summary>
        /// Table.Columns sets this, Identity and AllowNulls to '√' when the property holds and to
        /// an empty string otherwise. Callers therefore compare against '√' rather than test a
        /// bool.
        /// </summary>
        private string m_InPrimaryKey;
        #endregion

        #region public IColumn 成员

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

        public string DataType
        {
            get
            {
                return m_DataType;
            }
            set
            {
                m_DataType = value;
            }
        }

        public int Length
        {
            get
            {
                return m_length;
            }
            set
            {
                m_length = value;
            }
        }

        public string Identity
        {
            get
            {
                return m_Identity;
            }
            set
            {
                m_Identity = value;
            }
        }

        public string AllowNulls
        {
            get
            {
                return m_AllowNulls;
            }
            set
            {
                m_AllowNulls = value;
            }
        }

        public string Default
        {
            get
            {
                return m_Default;
            }
            set
            {
                m_Default = value;
            }
        }

        public string InPrimaryKey
        {
            get
            {
                return m_InPrimaryKey;
            }
            set
            {
                m_InPrimaryKey = value;
            }
        }

        #endregion
    }
}
