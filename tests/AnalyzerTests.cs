/*
 * Drives SQLAnalyzer as the Execute button does. One analyzer instance runs several statements in
 * turn against a new database. After each call the test reads CanExec, ResultInfo, ResultDT or
 * ErrMessage.
 */
using BLL;
using Xunit;

namespace Tests
{
    /// <summary>
    /// SQLAnalyzer, as the program's Execute button runs it, over the SQL Server stand-in.
    /// </summary>
    public class AnalyzerTests
    {
        [Fact]
        public void EachStatementRunsOnceAndReportsItsRows()
        {
            string connect = Stand.Database().ConnectString;
            SQLAnalyzer analyzer = new SQLAnalyzer();
            analyzer.AnalyzSql(connect, "create table t (n int)");
            Assert.True(analyzer.CanExec);
            analyzer.AnalyzSql(connect, "insert into t values (7)");
            // If the insert ran more than once, the later select would return more than one row
            // and Single would fail.
            Assert.StartsWith("(影响行数为1行)", analyzer.ResultInfo);
            analyzer.AnalyzSql(connect, "select n from t");
            Assert.StartsWith("(影响行数为1行)", analyzer.ResultInfo);
            // DataTable.Select() with no filter returns every row.
            Assert.Equal(7, Assert.Single(analyzer.ResultDT.Select())["n"]);
        }

        [Fact]
        public void BadSqlIsReportedNotThrown()
        {
            SQLAnalyzer analyzer = new SQLAnalyzer();
            analyzer.AnalyzSql(Stand.Database().ConnectString, "select * from nosuchtable");
            // The failure is reported through CanExec and ErrMessage, and the server's message
            // names the missing table.
            Assert.False(analyzer.CanExec);
            Assert.Contains("nosuchtable", analyzer.ErrMessage);
        }
    }
}
