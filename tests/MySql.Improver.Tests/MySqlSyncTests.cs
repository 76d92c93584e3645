/*
 * Runs MySqlSync against a live server on the test thread. Each call returns its result directly,
 * and exceptions go to OnException, which collects them in errors. The tests check the results,
 * the fallback values returned on failure, and that each failure is reported exactly once.
 */
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using Xunit;

namespace MySql.Improver.Tests
{
    public class MySqlSyncTests : IDisposable
    {
        private readonly List<Exception> errors = new List<Exception>();

        /// <summary>
        /// The handler is attached per test instance and removed in Dispose, so errors from other
        /// tests never reach this list.
        /// </summary>
        public MySqlSyncTests()
        {
            MySqlSync.OnException += Failed;
        }

        public void Dispose()
        {
            MySqlSync.OnException -= Failed;
        }

        private void Failed(Exception ex) { errors.Add(ex); }

        [Fact]
        public void OpensRunsReadsFillsAndCloses()
        {
            Assert.True(MySqlSync.OpenConnection(TestSettings.Server, TestSettings.User, TestSettings.Password, TestSettings.Database));
            MySqlSync.ExecuteQuery("DROP TABLE IF EXISTS sync_rows");
            Assert.Equal(0, MySqlSync.ExecuteQuery("CREATE TABLE sync_rows (id INT, name VARCHAR(20))"));
            Assert.Equal(2, MySqlSync.ExecuteQuery("INSERT INTO sync_rows VALUES (1, 'one'), (2, 'two')"));
            Assert.Equal(2L, MySqlSync.ExecuteScalar("SELECT COUNT(*) FROM sync_rows"));

            List<string> rows = new List<string>();
            // The caller disposes the returned reader here, and the using block closes it before
            // ExecuteFill is called.
            using (MySqlDataReader reader = MySqlSync.ExecuteReader("SELECT id, name FROM sync_rows ORDER BY id"))
            {
                while (reader.Read()) { rows.Add(reader.GetInt32(0) + ":" + reader.GetString(1)); }
            }
            Assert.Equal(new[] { "1:one", "2:two" }, rows);

            DataTable table = MySqlSync.ExecuteFill("SELECT id, name FROM sync_rows ORDER BY id").Tables[0];
            Assert.Equal(2, table.Rows.Count);
            Assert.Equal("two", table.Rows[1]["name"]);

            Assert.Equal(0, MySqlSync.ExecuteQuery("DROP TABLE sync_rows"));
            Assert.True(MySqlSync.CloseConnection());
            Assert.Empty(errors);
        }

        [Fact]
        public void BadStatementReachesOnExceptionWithFallbackValues()
        {
            Assert.True(MySqlSync.OpenConnection(TestSettings.Server, TestSettings.User, TestSettings.Password, TestSettings.Database));
            // Each failing call returns its fallback, -1 for a query and null for the others, and
            // adds one exception, so four calls give four errors.
            Assert.Equal(-1, MySqlSync.ExecuteQuery("NOT A STATEMENT"));
            Assert.Null(MySqlSync.ExecuteScalar("NOT A STATEMENT"));
            Assert.Null(MySqlSync.ExecuteReader("NOT A STATEMENT"));
            Assert.Null(MySqlSync.ExecuteFill("NOT A STATEMENT"));
            Assert.Equal(4, errors.Count);
            Assert.All(errors, ex => Assert.IsType<MySqlException>(ex));
            MySqlSync.CloseConnection();
        }

        [Fact]
        public void WrongPasswordAfterGoodOpenReturnsFalseAndReachesOnException()
        {
            Assert.True(MySqlSync.OpenConnection(TestSettings.Server, TestSettings.User, TestSettings.Password, TestSettings.Database));
            // A failed reopen over an open connection returns false and leaves ConnectionState
            // false rather than keeping the earlier open state; the wrong password is the only
            // error reported.
            Assert.False(MySqlSync.OpenConnection(TestSettings.Server, TestSettings.User, TestSettings.Password + "-wrong", TestSettings.Database));
            Assert.False(MySqlShared.ConnectionState);
            Assert.IsType<MySqlException>(Assert.Single(errors));
        }
    }
}
