/*
 * Creates the goods table, a view and a procedure through Stand. It then reads them back through
 * SQLServerDMO.Server with the same credentials, expecting the same column shape and texts as the
 * ADO path.
 */
using System.Linq;
using IServer;
using Xunit;

namespace Tests
{
    /// <summary>
    /// SQLServerDMO over the SQL-DMO and SQL Server stand-ins, joined as examples/DmoExample joins it.
    /// </summary>
    public class DmoTests
    {
        [Fact]
        public void CreatedDatabaseListsTableColumnsViewAndProcedure()
        {
            string view = "create view cheap as select name from goods where price < 2";
            string procedure = "create procedure allgoods as select * from goods";
            string name = Stand.Database(AdoTests.Goods, view, procedure).Name;
            SQLServerDMO.Server server = new SQLServerDMO.Server();
            server.ServerName = Stand.ServerName;
            server.UserID = Stand.UserID;
            server.Password = Stand.Password;
            // Setting DbName limits the listing to this one database, so Single succeeds.
            server.DbName = name;
            server.Connect();
            IDatabase database = server.Databases.Single();
            ITable table = database.Tables.Single();
            Assert.Equal("goods", table.Name);
            AdoTests.AssertGoodsColumns(table.Columns);
            Assert.Equal(view, database.Views.Single().Text);
            Assert.Equal(procedure, database.StoredProcedures.Single().Text);
            server.DisConnect();
        }
    }
}
