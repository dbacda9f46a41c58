/*
 * Holds one saved server's name, login, password, database name and GUID for the server list.
 */
namespace ObdaTra
{  
    /// <summary>
    /// 服务器信息。
    /// </summary>
    public struct ServerInfo
    {
        public string ServerName;
        public string UserID;
        public string Password;
        public string DbName;
        public string GUID;
    }
}
