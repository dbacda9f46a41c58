/*
 * Round-trips the saved server list kept in ServerList.XML beside the executable: an absent file,
 * a hand-written file, two additions, and deletion by GUID. The test deletes the file before and
 * after its steps, so later reads start from a known state.
 */
using System.IO;
using System.Windows.Forms;
using ObdaTra;
using Xunit;

namespace Tests
{
    public class ServerListTests
    {
        [Fact]
        public void AddedServersAreListedAndDeletedByGuid()
        {
            string path = Path.Combine(Application.StartupPath, "ServerList.XML");
            File.Delete(path);
            Assert.Empty(ServerListXML.GetServerList());
            // Deleting an unknown GUID when no file exists must not create the file.
            ServerListXML.DeleteServer("none");
            Assert.False(File.Exists(path));
            File.WriteAllText(path, "<Servers><Server><Name>s</Name><UserID>u</UserID><Password>pw0</Password><DbName/><GUID>g</GUID></Server></Servers>");
            // A file written with a plain password is still read back as that text.
            Assert.Equal("pw0", Assert.Single(ServerListXML.GetServerList()).Password);
            File.Delete(path);

            ServerListXML.AddServer("127.0.0.1,1433", "sa", "pw1", "shop", "guid-1");
            ServerListXML.AddServer("127.0.0.1,1434", "user", "pw2", "", "guid-2");
            // The saved file does not contain the password as given, yet GetServerList returns it
            // unchanged.
            Assert.DoesNotContain("pw1", File.ReadAllText(path));
            var servers = ServerListXML.GetServerList();
            Assert.Equal(2, servers.Count);
            // Entries come back in the order they were added, and an empty DbName round-trips as
            // an empty string.
            Assert.Equal(new[] { "127.0.0.1,1433", "sa", "pw1", "shop", "guid-1" },
                new[] { servers[0].ServerName, servers[0].UserID, servers[0].Password, servers[0].DbName, servers[0].GUID });
            Assert.Equal(new[] { "127.0.0.1,1434", "user", "pw2", "", "guid-2" },
                new[] { servers[1].ServerName, servers[1].UserID, servers[1].Password, servers[1].DbName, servers[1].GUID });

            ServerListXML.DeleteServer("guid-1");
            servers = ServerListXML.GetServerList();
            // Deleting guid-1 leaves only guid-2.
            Assert.Equal("guid-2", Assert.Single(servers).GUID);
            File.Delete(path);
        }
    }
}
