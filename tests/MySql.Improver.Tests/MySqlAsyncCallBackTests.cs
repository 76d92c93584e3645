/*
 * Drives MySqlAsyncCallBack against a live server. Each call gets a delegate that pushes its
 * result into the shared results queue, and the test thread takes those results in order with
 * Next. Exceptions raised on the worker threads reach the same queue through OnException. A
 * failure therefore arrives in place of the value the callback would have given.
 */
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using Xunit;

namespace MySql.Improver.Tests
{
    public class MySqlAsyncCallBackTests : AsyncResults, IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this handler is attached per test and
        /// removed in Dispose; left attached, the handlers of finished tests would stay on the
        /// static event.
        /// </summary>
        public MySqlAsyncCallBackTests()
        {
            MySqlAsyncCallBack.OnException += Failed;
        }

        public void Dispose()
        {
            MySqlAsyncCallBack.OnException -= Failed;
        }

        private void Failed(Exception ex) { results.Add(ex); }

        [Fact]
        public void OpensRunsReadsFillsAndCloses()
        {
            MySqlAsyncCallBack.OpenConnection(() => results.Add("opened"), TestSettings.Server, TestSettings.User, TestSettings.Password, TestSettings.Database);
            Assert.Equal("opened", Next());
            MySqlAsyncCallBack.ExecuteQuery(i => results.Add(i), "DROP TABLE IF EXISTS callback_rows");
            // Only the type is checked, so the step passes whether or not the table existed
            // before.
            Assert.IsType<int>(Next());
            MySqlAsyncCallBack.ExecuteQuery(i => results.Add(i), "CREATE TABLE callback_rows (id INT, name VARCHAR(20))");
            Assert.Equal(0, Next());
            MySqlAsyncCallBack.ExecuteQuery(i => results.Add(i), "INSERT INTO callback_rows VALUES (1, 'one'), (2, 'two')");
            Assert.Equal(2, Next());
            MySqlAsyncCallBack.ExecuteScalar(obj => results.Add(obj), "SELECT COUNT(*) FROM callback_rows");
            // COUNT(*) comes back as a boxed long, and a boxed int 2 would not equal 2L.
            Assert.Equal(2L, Next());
            MySqlAsyncCallBack.ExecuteReader(reader =>
            {
                List<string> rows = new List<string>();
                using (reader)
                {
                    while (reader.Read()) { rows.Add(reader.GetInt32(0) + ":" + reader.GetString(1)); }
                }
                results.Add(rows);
            }, "SELECT id, name FROM callback_rows ORDER BY id");
            Assert.Equal(new List<string> { "1:one", "2:two" }, Next());
            MySqlAsyncCallBack.ExecuteFill(ds => results.Add(ds), "SELECT id, name FROM callback_rows ORDER BY id");
            DataTable table = Assert.IsType<DataSet>(Next()).Tables[0];
            Assert.Equal(2, table.Rows.Count);
            Assert.Equal("two", table.Rows[1]["name"]);
            MySqlAsyncCallBack.ExecuteQuery(i => results.Add(i), "DROP TABLE callback_rows");
            Assert.Equal(0, Next());
            MySqlAsyncCallBack.CloseConnection(() => results.Add("closed"));
            Assert.Equal("closed", Next());
        }

        [Fact]
        public void CallWaitsWhileAnotherHoldsAReaderOpen()
        {
            MySqlAsyncCallBack.OpenConnection(() => results.Add("opened"), TestSettings.Server, TestSettings.User, TestSettings.Password, TestSettings.Database);
            Assert.Equal("opened", Next());
            // The callback holds the reader open for 500 ms after reporting "reading", which gives
            // the test time to issue the next call while the reader is still open.
            MySqlAsyncCallBack.ExecuteReader(reader =>
            {
                results.Add("reading");
                Thread.Sleep(500);
                reader.Close();
                results.Add("read");
            }, "SELECT 1");
            Assert.Equal("reading", Next());
            MySqlAsyncCallBack.ExecuteQuery(i => results.Add(i), "DO 1");
            // "read" must come before the query's 0, which shows that the DO 1 statement waited
            // for the reader to close instead of running alongside it.
            Assert.Equal("read", Next());
            Assert.Equal(0, Next());
            MySqlAsyncCallBack.CloseConnection(() => results.Add("closed"));
            Assert.Equal("closed", Next());
        }

        [Fact]
        public void BadStatementReachesOnException()
        {
            MySqlAsyncCallBack.OpenConnection(() => results.Add("opened"), TestSettings.Server, TestSettings.User, TestSettings.Password, TestSettings.Database);
            Assert.Equal("opened", Next());
            MySqlAsyncCallBack.ExecuteQuery(i => results.Add(i), "NOT A STATEMENT");
            Assert.IsType<MySqlException>(Next());
            MySqlAsyncCallBack.CloseConnection(() => results.Add("closed"));
            Assert.Equal("closed", Next());
        }

        [Fact]
        public void WrongPasswordReachesOnException()
        {
            MySqlAsyncCallBack.OpenConnection(() => results.Add("opened"), TestSettings.Server, TestSettings.User, TestSettings.Password + "-wrong", TestSettings.Database);
            // The exception must be the first result taken, so the open callback must not have run
            // before it; nothing is closed because the open failed.
            Assert.IsType<MySqlException>(Next());
        }
    }
}
