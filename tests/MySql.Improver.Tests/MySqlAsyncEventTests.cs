/*
 * Drives MySqlAsyncEvent against a live server. The constructor hooks each static result event to
 * a handler that pushes the result into the shared queue, and each test calls a method and takes
 * the matching result with Next. Exceptions raised on the worker threads land in the same queue
 * through OnException, so they arrive in place of the event a call would otherwise raise. Tests
 * open and wait for "opened" before running statements, and close at the end.
 */
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using Xunit;

namespace MySql.Improver.Tests
{
    public class MySqlAsyncEventTests : AsyncResults, IDisposable
    {
        public MySqlAsyncEventTests()
        {
            MySqlAsyncEvent.OnOpenConnection += Opened;
            MySqlAsyncEvent.OnCloseConnection += Closed;
            MySqlAsyncEvent.OnExecuteQuery += Executed;
            // The compiler picks each Executed overload by the parameter type of the event's
            // delegate: int for queries, object for scalars and DataSet for fills.
            MySqlAsyncEvent.OnExecuteScalar += Executed;
            MySqlAsyncEvent.OnExecuteReader += Read;
            MySqlAsyncEvent.OnExecuteFill += Executed;
            MySqlAsyncEvent.OnException += Failed;
        }

        /// <summary>
        /// Detaches each handler added in the constructor; left on the static events, the handlers
        /// of finished tests would keep receiving every later result.
        /// </summary>
        public void Dispose()
        {
            MySqlAsyncEvent.OnOpenConnection -= Opened;
            MySqlAsyncEvent.OnCloseConnection -= Closed;
            MySqlAsyncEvent.OnExecuteQuery -= Executed;
            MySqlAsyncEvent.OnExecuteScalar -= Executed;
            MySqlAsyncEvent.OnExecuteReader -= Read;
            MySqlAsyncEvent.OnExecuteFill -= Executed;
            MySqlAsyncEvent.OnException -= Failed;
        }

        private void Opened() { results.Add("opened"); }

        private void Closed() { results.Add("closed"); }

        private void Executed(int i) { results.Add(i); }

        private void Executed(object obj) { results.Add(obj); }

        private void Executed(DataSet ds) { results.Add(ds); }

        private void Failed(Exception ex) { results.Add(ex); }

        /// <summary>
        /// Reads the rows on the worker thread and closes the reader, which falls to the handler.
        /// </summary>
        private void Read(MySqlDataReader reader)
        {
            List<string> rows = new List<string>();
            using (reader)
            {
                while (reader.Read()) { rows.Add(reader.GetInt32(0) + ":" + reader.GetString(1)); }
            }
            results.Add(rows);
        }

        [Fact]
        public void OpensRunsReadsFillsAndCloses()
        {
            MySqlAsyncEvent.OpenConnection(TestSettings.Server, TestSettings.User, TestSettings.Password, TestSettings.Database);
            Assert.Equal("opened", Next());
            MySqlAsyncEvent.ExecuteQuery("DROP TABLE IF EXISTS event_rows");
            Assert.IsType<int>(Next());
            MySqlAsyncEvent.ExecuteQuery("CREATE TABLE event_rows (id INT, name VARCHAR(20))");
            Assert.Equal(0, Next());
            MySqlAsyncEvent.ExecuteQuery("INSERT INTO event_rows VALUES (1, 'one'), (2, 'two')");
            Assert.Equal(2, Next());
            MySqlAsyncEvent.ExecuteScalar("SELECT COUNT(*) FROM event_rows");
            // The scalar arrives as a boxed long, so 2L is expected and a plain 2 would not match.
            Assert.Equal(2L, Next());
            MySqlAsyncEvent.ExecuteReader("SELECT id, name FROM event_rows ORDER BY id");
            Assert.Equal(new List<string> { "1:one", "2:two" }, Next());
            MySqlAsyncEvent.ExecuteFill("SELECT id, name FROM event_rows ORDER BY id");
            DataTable table = Assert.IsType<DataSet>(Next()).Tables[0];
            Assert.Equal(2, table.Rows.Count);
            Assert.Equal("two", table.Rows[1]["name"]);
            MySqlAsyncEvent.ExecuteQuery("DROP TABLE event_rows");
            Assert.Equal(0, Next());
            MySqlAsyncEvent.CloseConnection();
            Assert.Equal("closed", Next());
        }

        [Fact]
        public void QueryRunsWithNoHandlerAttached()
        {
            MySqlAsyncEvent.OpenConnection(TestSettings.Server, TestSettings.User, TestSettings.Password, TestSettings.Database);
            Assert.Equal("opened", Next());
            // A temporary table exists only on the connection that made it and is dropped when
            // that connection closes, so the test needs no cleanup.
            MySqlAsyncEvent.ExecuteQuery("CREATE TEMPORARY TABLE unheard_rows (id INT)");
            Assert.Equal(0, Next());
            // With the query handler detached, the insert puts no result in the queue, so there is
            // nothing to wait on and the test polls for the row instead.
            MySqlAsyncEvent.OnExecuteQuery -= Executed;
            MySqlAsyncEvent.ExecuteQuery("INSERT INTO unheard_rows VALUES (1)");
            object count = 0L;
            // Polls up to 50 times, 100 ms apart (about 5 seconds), and stops at the first count
            // other than 0L; each try takes exactly one scalar result, so the queue stays in step.
            for (int tries = 0; tries < 50 && count.Equals(0L); tries++)
            {
                Thread.Sleep(100);
                MySqlAsyncEvent.ExecuteScalar("SELECT COUNT(*) FROM unheard_rows");
                count = Next();
            }
            Assert.Equal(1L, count);
            // Dispose removes OnExecuteQuery again, and removing a handler that is no longer
            // attached leaves the event unchanged.
            MySqlAsyncEvent.CloseConnection();
            Assert.Equal("closed", Next());
        }

        [Fact]
        public void BadStatementReachesOnException()
        {
            MySqlAsyncEvent.OpenConnection(TestSettings.Server, TestSettings.User, TestSettings.Password, TestSettings.Database);
            Assert.Equal("opened", Next());
            MySqlAsyncEvent.ExecuteQuery("NOT A STATEMENT");
            Assert.IsType<MySqlException>(Next());
            MySqlAsyncEvent.CloseConnection();
            Assert.Equal("closed", Next());
        }

        [Fact]
        public void WrongPasswordReachesOnException()
        {
            MySqlAsyncEvent.OpenConnection(TestSettings.Server, TestSettings.User, TestSettings.Password + "-wrong", TestSettings.Database);
            // The exception must be the first result taken, so no "opened" may come before it;
            // nothing is closed because the open failed.
            Assert.IsType<MySqlException>(Next());
        }
    }
}
