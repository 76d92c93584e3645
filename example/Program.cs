using System;
using System.Data;
using System.Threading;

namespace MySql.Improver.Example
{
    /// <summary>
    /// Creates a table, fills it and reads it back once through each of the three classes, then
    /// drops it and closes. The settings are those of the tests.
    /// </summary>
    public static class Program
    {
        public static int Main()
        {
            string server = Environment.GetEnvironmentVariable("IMPROVER_SERVER") ?? "localhost";
            string user = Environment.GetEnvironmentVariable("IMPROVER_USER") ?? "improver";
            string password = Environment.GetEnvironmentVariable("IMPROVER_PASSWORD") ?? "improver_pw";
            string db = Environment.GetEnvironmentVariable("IMPROVER_DATABASE") ?? "improver_test";
            MySqlSync.OnException += ex => Console.WriteLine("error: " + ex.Message);
            MySqlAsyncEvent.OnException += ex => Console.WriteLine("error: " + ex.Message);
            MySqlAsyncCallBack.OnException += ex => Console.WriteLine("error: " + ex.Message);

            // MySqlSync: on this thread, with fallback return values.
            if (!MySqlSync.OpenConnection(server, user, password, db)) { return 1; }
            MySqlSync.ExecuteQuery("DROP TABLE IF EXISTS example_fruit");
            MySqlSync.ExecuteQuery("CREATE TABLE example_fruit (id INT, name VARCHAR(20))");
            Console.WriteLine("inserted: " + MySqlSync.ExecuteQuery("INSERT INTO example_fruit VALUES (1, 'apple'), (2, 'pear'), (3, 'plum')"));
            Console.WriteLine("count: " + MySqlSync.ExecuteScalar("SELECT COUNT(*) FROM example_fruit"));

            // MySqlAsyncEvent: on a new thread, the result through a static event.
            ManualResetEvent done = new ManualResetEvent(false);
            MySqlAsyncEvent.OnExecuteReader += reader =>
            {
                using (reader)
                {
                    while (reader.Read()) { Console.WriteLine("row: " + reader.GetInt32(0) + " " + reader.GetString(1)); }
                }
                done.Set();
            };
            MySqlAsyncEvent.ExecuteReader("SELECT id, name FROM example_fruit ORDER BY id");
            if (!done.WaitOne(TimeSpan.FromSeconds(30))) { return 1; }

            // MySqlAsyncCallBack: on a new thread, the result through the delegate passed along.
            done.Reset();
            MySqlAsyncCallBack.ExecuteFill(ds =>
            {
                foreach (DataRow row in ds.Tables[0].Rows) { Console.WriteLine("filled: " + row["id"] + " " + row["name"]); }
                done.Set();
            }, "SELECT id, name FROM example_fruit ORDER BY id");
            if (!done.WaitOne(TimeSpan.FromSeconds(30))) { return 1; }

            MySqlSync.ExecuteQuery("DROP TABLE example_fruit");
            Console.WriteLine("closed: " + MySqlSync.CloseConnection());
            return 0;
        }
    }
}
