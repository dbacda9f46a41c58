/*
 * Keeps a list of database servers in ServerList.XML in the application's startup folder, with no
 * state held between calls. AddServer and DeleteServer each load the whole file, change it and
 * save it back, while GetServerList only reads it. Each Server element stores Name, UserID,
 * Password, DbName and GUID in that order. Readers find these by position, so the order must not
 * change. Passwords are written DPAPI-encrypted for the current user and decrypted when listed.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Windows.Forms;
using System.IO;

namespace ObdaTra
{   
    /// <summary>
    /// 服务器列表方法。
    /// </summary>
    class ServerListXML
    {
        /// <summary>
        /// 添加服务器。
        /// </summary>
        /// <param name="serverName">服务器名</param>
        /// <param name="userID">服务器登陆名</param>
        /// <param name="password">服务器登陆名密码</param>
        /// <param name="dbName">数据库名</param>
        /// <param name="guid">服务器GUID</param>
        public static void AddServer(string serverName, string userID, string password, string dbName, string guid)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, loading does not fetch external resources such as DTDs or
            // entities.
            doc.XmlResolver = null;
            XmlElement xRoot;

            // An existing list gets the new entry appended to its root; otherwise a new document
            // with a declaration and a Servers root is built.
            if (File.Exists(Application.StartupPath + "\\ServerList.XML"))
            {
                doc.Load(Application.StartupPath + "\\ServerList.XML");
                xRoot = doc.DocumentElement;
            }
            else
            {
                XmlDeclaration xmldecl;
                xmldecl = doc.CreateXmlDeclaration("1.0", null, null);
                doc.AppendChild(xmldecl);
                xRoot = doc.CreateElement("Servers");
                doc.AppendChild(xRoot);
            }

            // The five children are appended in the fixed order that GetServerList and
            // DeleteServer read by index, and no check is made for an existing GUID.
            XmlNode xNewServer = doc.CreateElement("Server");
            XmlNode xName = doc.CreateElement("Name");
            xName.InnerText = serverName;
            XmlNode xUserID = doc.CreateElement("UserID");
            xUserID.InnerText = userID;
            XmlNode xPassword = doc.CreateElement("Password");
            // The password is kept encrypted for the current user (DPAPI), never in clear text.
            xPassword.InnerText = Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(password), null, DataProtectionScope.CurrentUser));
            XmlNode xDBName = doc.CreateElement("DbName");
            xDBName.InnerText = dbName;
            XmlNode xGUID = doc.CreateElement("GUID");
            xGUID.InnerText = guid;

            xNewServer.AppendChild(xName);
            xNewServer.AppendChild(xUserID);
            xNewServer.AppendChild(xPassword);
            xNewServer.AppendChild(xDBName);
            xNewServer.AppendChild(xGUID);

            xRoot.AppendChild(xNewServer);

            // Save rewrites the whole file, including the created root when the file was new.
            doc.Save(Application.StartupPath + "\\ServerList.XML");
        }
        /// <summary>
        /// 获取服务器列表
        /// </summary>
        /// <returns>返回一个包含服务器信息的List</returns>
        public static List<ServerInfo> GetServerList()
        {
            List<ServerInfo> lstServerList = new List<ServerInfo>();
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;

            // A missing file gives an empty list rather than an error.
            if (File.Exists(Application.StartupPath + "\\ServerList.XML"))
            {
                doc.Load(Application.StartupPath + "\\ServerList.XML");

                // Every root child is treated as a server, and one that lacks any of the five
                // children makes the read fail with an exception.
                XmlNodeList xServers = doc.DocumentElement.ChildNodes;

                foreach (XmlNode xServer in xServers)
                {
                    ServerInfo si = new ServerInfo();
                    si.ServerName = xServer.ChildNodes[0].InnerText;
                    si.UserID = xServer.ChildNodes[1].InnerText;
                    si.Password = xServer.ChildNodes[2].InnerText;
                    try
                    {
                        // This undoes AddServer's steps in reverse: Base64 to bytes, unprotect
                        // with the same scope and no entropy, then UTF-8 to text.
                        si.Password = Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(si.Password), null, DataProtectionScope.CurrentUser));
                    }
                    // A clear-text password from an older list, or one protected for another
                    // user, is kept as written.
                    catch (FormatException) { }
                    catch (CryptographicException) { }
                    // DbName and GUID are the fourth and fifth children, matching AddServer's
                    // order.
                    si.DbName = xServer.ChildNodes[3].InnerText;
                    si.GUID = xServer.ChildNodes[4].InnerText;
                    lstServerList.Add(si);
                }

            }
            return lstServerList;
        }
        /// <summary>
        /// 删除服务器
        /// </summary>
        /// <param name="guid">GUID</param>
        public static void DeleteServer(string guid)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            XmlElement xRoot;

            if (File.Exists(Application.StartupPath + "\\ServerList.XML"))
            {
                doc.Load(Application.StartupPath + "\\ServerList.XML");
                xRoot = doc.DocumentElement;
            }
            else
            {
                // With no file there is nothing to delete, and no file is created.
                return;
            }

            foreach (XmlNode xServer in xRoot.ChildNodes)
            {
                // The GUID is matched by exact, case-sensitive comparison with the fifth child's
                // text.
                if (xServer.ChildNodes[4].InnerText == guid)
                {
                    xRoot.RemoveChild(xServer);
                }

            }

            // The file is saved even when no entry matched.
            doc.Save(Application.StartupPath + "\\ServerList.XML");
        }
    }
}
