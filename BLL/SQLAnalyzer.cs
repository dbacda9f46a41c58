/*
 * Runs one SQL text against a given connection string, times the call with a Stopwatch and keeps
 * the outcome in read-only properties. After AnalyzSql returns, CanExec tells whether ResultDT,
 * ResultInfo and ElapsedTime describe this run or ErrMessage holds the exception text.
 */
using System;
using System.Diagnostics;
using System.Data;
using SQLServerDAL;

namespace BLL
{
    public class SQLAnalyzer
    {
        bool canExec;
        public bool CanExec
        {
            get { return canExec; }
        }

        string errMessage;
        public string ErrMessage
        {
            get { return errMessage; }
        }

        string resultInfo;
        public string ResultInfo
        {
            get { return resultInfo; }
        }

        DataTable resultDT;
        public DataTable ResultDT
        {
            get { return resultDT; }
        }

        long m_ElapsedTime;
        public long ElapsedTime
        {
            get { return m_ElapsedTime; }
        }

        public void AnalyzSql(string connstr, string sql)
        {
            // DbHelperSQL.Query fills n with the affected-row count through its out parameter.
            int n = 0;
            try
            {                
                Stopwatch watch = new Stopwatch();
                watch.Start();
                resultDT = DbHelperSQL.Query(connstr, sql, out n);
                watch.Stop();
                // Only the Query call is timed, so building resultInfo below is not counted.
                m_ElapsedTime = watch.ElapsedMilliseconds;
                canExec = true;
            }
            catch (Exception ex)
            {
                // Only CanExec and ErrMessage are set here; the other properties keep values from
                // any earlier call.
                this.canExec = false;
                this.errMessage = ex.Message;
            }
            if (canExec)
            {
                // A statement that returns rows reports the row count of that table; otherwise the
                // count of rows affected is used.
                if (resultDT.Columns.Count > 0)
                {
                    // For example, a query returning 3 rows in 12 ms reports 3 rows, then 12 ms on
                    // a new line.
                    resultInfo = "(影响行数为" + resultDT.Rows.Count.ToString() + "行)" + "\r\n用时" + m_ElapsedTime+"毫秒";
                }
                else
                {
                    resultInfo = "(影响行数为" + n.ToString() + "行)" + "\r\n用时" + m_ElapsedTime +"毫秒";
                }
               
               
            }
        }


    }
}
