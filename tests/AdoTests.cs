/*
 * Tests SQLServerADO's browsing: connecting, listing databases, tables, columns, views and
 * procedures, reading rows, building scripts and dropping a table. Each test creates a new
 * uniquely named database through Stand.Database, which runs the given statements and returns that
 * database as Server(null) lists it. Some tests then list it again through Stand.Server(name) to
 * read it fresh. AssertGoodsColumns holds the expected column shape of the goods table and is
 * shared with DmoTests, so both read paths must report it the same way.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using IServer;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The browsing jobs of SQLServerADO, as the program joins them, over the SQL Server stand-in.
    /// </summary>
    public class AdoTests
    {
        internal const string Goods = "CREATE TABLE [goods]([id] [int] IDENTITY(1,1) NOT NULL PRIMARY KEY, [name] [varchar](50) NOT NULL, [price] [float] NULL DEFAULT (0))";

        [Fact]
        public void WrongPasswordFailsToConnect()
        {
            // Server(null) sets no database name. ThrowsAny passes on any exception type, so the
            // test does not depend on which error the driver raises.
            SQLServerADO.Server server = Stand.Server(null);
            server.Password = "wrong";
            Assert.ThrowsAny<Exception>(() => server.Connect());
        }

        [Fact]
        public void CreatedDatabaseIsListedWithItsCreateDate()
        {
            IDatabase database = Stand.Database();
            // CreateDate is a string that DateTime.Parse must read in the current culture. It has
            // to fall within the last five minutes, since the database was just created.
            Assert.InRange(DateTime.Parse(database.CreateDate), DateTime.Now.AddMinutes(-5), DateTime.Now);
            // A server given a DbName lists only that database, so Single succeeds. Its date must
            // match the one from the all-databases listing.
            Assert.Equal(database.CreateDate, Stand.Server(database.Name).Databases.Single().CreateDate);
        }

        [Fact]
        public void SecondReadListsEachItemOnce()
        {
            IDatabase database = Stand.Database(Goods, "create view v as select name from goods", "create procedure p as select 1");
            // Each argument is a separate read. The first fills the list and the second reads
            // again, so equal counts show that a repeat read does not append duplicates.
            Assert.Equal(database.Tables.Count, database.Tables.Count);
            Assert.Equal(database.Views.Count, database.Views.Count);
            Assert.Equal(database.StoredProcedures.Count, database.StoredProcedures.Count);
            ITable table = database.Tables.Single();
            Assert.Equal(table.Columns.Count, table.Columns.Count);
        }

        [Fact]
        public void TableColumnsCarryIdentityKeyNullsDefaultAndLength()
        {
            AssertGoodsColumns(Stand.Database(Goods).Tables.Single().Columns);
        }

        /// <summary>
        /// Flag columns use "√" for true and an empty string for false, not null.
        /// </summary>
        internal static void AssertGoodsColumns(List<IColumn> columns)
        {
            Assert.Equal(new[] { "id", "name", "price" }, columns.Select(c => c.Name));
            Assert.Equal(new[] { "int", "varchar", "float" }, columns.Select(c => c.DataType));
            Assert.Equal(new[] { "√", "", "" }, columns.Select(c => c.Identity));
            Assert.Equal(new[] { "√", "", "" }, columns.Select(c => c.InPrimaryKey));
            // Only price allows nulls, because id and name are declared NOT NULL.
            Assert.Equal(new[] { "", "", "√" }, columns.Select(c => c.AllowNulls));
            // Only price has a default, so it is the only column with non-empty text.
            Assert.Equal(new[] { "", "", "(0)" }, columns.Select(c => c.Default));
            Assert.Equal(50, columns[1].Length);
        }

        [Fact]
        public void ViewAndProcedureTextsAreListed()
        {
            string view = "create view cheap as select name from goods where price < 2";
            string procedure = "create procedure allgoods as select * from goods";
            IDatabase database = Stand.Database(Goods, view, procedure);
            Assert.Equal(view, database.Views.Single().Text);
            Assert.Equal(procedure, database.StoredProcedures.Single().Text);
        }

        [Fact]
        public void TableDataIsRead()
        {
            DataTable data = Stand.Database(Goods, "insert into goods(name, price) values ('pen', 1.5)").Tables.Single().UserData();
            // id is 1 because IDENTITY(1,1) starts at 1, and the float 1.5 comes back as a double.
            Assert.Equal(new object[] { 1, "pen", 1.5 }, ((DataRow)Assert.Single(data.Rows)).ItemArray);
        }

        [Fact]
        public void TableScriptsNameItsColumns()
        {
            ITable table = Stand.Database(Goods).Tables.Single();
            Assert.Equal("Select [id],[name],[price] From goods", table.SelectSql());
            // Lines are joined with CRLF, and each column is assigned a txt_ placeholder of its
            // own name.
            Assert.Equal("Update goods set \r\nid = txt_id,\r\nname = txt_name,\r\nprice = txt_price\r\n where your condition", table.UpdateSql());
            string create = table.CreateSql();
            Assert.Contains("[id] [int] IDENTITY(1,1) NOT NULL,", create);
            Assert.Contains("[name] [varchar](50) COLLATE Chinese_PRC_CI_AS NOT NULL,", create);
            // The price line ends at NULL, so the column's DEFAULT (0) is not written into its
            // definition.
            Assert.Contains("[price] [float] NULL,", create);
            Assert.Contains("CONSTRAINT [PK_goods] PRIMARY KEY CLUSTERED \r\n(\r\n[id] ASC\r\n)", create);
            create = Stand.Database("create table item (code char(3) not null primary key, title nvarchar(20) null, price decimal(9,2) null)").Tables.Single().CreateSql();
            // Checks char, nvarchar and decimal sizing. nvarchar(20) must print 20 characters
            // rather than its 40-byte storage length, and decimal prints precision,scale.
            // Definitions are separated by CRLF and five spaces.
            Assert.Contains("[code] [char](3) NOT NULL,\r\n     [title] [nvarchar](20) NULL,\r\n     [price] [decimal](9,2) NULL,", create);
        }

        [Fact]
        public void DroppedTableLeavesTables()
        {
            IDatabase database = Stand.Database(Goods);
            database.Tables.Single().Delete();
            // A fresh Server rereads the database, so the check sees the dropped table gone from
            // the server.
            Assert.Empty(Stand.Server(database.Name).Databases.Single().Tables);
        }
    }
}
