using MySql.Data.MySqlClient;
using System;
using System.Data;

using System.Threading;




namespace MySql.Improver
{
    /// <summary>
    /// Every method here returns at once and reports on a new thread, so handlers run off the
    /// caller's thread and must marshal to a UI thread themselves.
    /// </summary>
    public static class MySqlAsyncEvent
    {
        public class EventHandlers
        {
            public delegate void OnExecuteReaderEventHandler(MySqlDataReader reader);
            public delegate void OnExecuteScalarEventHandler(object obj);
            public delegate void OnExecuteQueryEventHandler(int i);
            public delegate void OnExecuteFillEventHandler(DataSet ds);
            public delegate void OnConnectionEventHandler();
            public delegate void OnExceptionEventHandler(Exception ex);
        }

        /// <summary>
        /// Occurs when a connection has been opened.
        /// </summary>
        public static event EventHandlers.OnConnectionEventHandler OnOpenConnection;

        /// <summary>
        /// Occurs when a connection has been closed.
        /// </summary>
        public static event EventHandlers.OnConnectionEventHandler OnCloseConnection;

        /// <summary>
        /// Occurs when a query has been executed.
        /// </summary>
        public static event EventHandlers.OnExecuteQueryEventHandler OnExecuteQuery;

        /// <summary>
        /// Occurs when a reader has been executed.
        /// </summary>
        public static event EventHandlers.OnExecuteReaderEventHandler OnExecuteReader;

        /// <summary>
        /// Occurs when a scalar has been executed.
        /// </summary>
        public static event EventHandlers.OnExecuteScalarEventHandler OnExecuteScalar;


        /// <summary>
        /// Occurs when a fill method has been executed.
        /// </summary>
        public static event EventHandlers.OnExecuteFillEventHandler OnExecuteFill;

        /// <summary>
        /// Occurs when a error occurs.
        /// </summary>
        public static event EventHandlers.OnExceptionEventHandler OnException;

        /// <summary>
        /// With no handler attached, exceptions are dropped silently, including failures of the
        /// background work.
        /// </summary>
        private static void raiseOnException(Exception ex)
        {
            if (OnException != null) { OnException(ex); }
        }



        /// <summary>
        /// Opens a connection to datatase asynchronously and raise OnOpenConnection event is done.
        /// Use OnException for exception handling.
        /// </summary>
        /// <param name="server">address of the server to connect to</param>
        /// <param name="userid">userid to authenticate for</param>
        /// <param name="password">password to authenticate for</param>
        ///  <param name="db">database to connect to</param>
        public static void OpenConnection(string server, string userid, string password ,string db="")
        {
            // This catch sees only errors in creating or starting the thread; errors while
            // connecting arrive later through the catch in AsyncOpenConnection.
            try
            {
                Thread t = new Thread(() => { lock (MySqlShared.ConnectionLock) { AsyncOpenConnection(server, userid, password, db); } });
                t.Start();
            }
            catch (Exception ex)
            {
                raiseOnException(ex);
            }
        }

        /// <summary>
        /// Closes a connection opened earlier, if the last check saw it alive, and replaces the
        /// shared connection before opening.
        /// </summary>
        private static void AsyncOpenConnection(string server, string userid, string password, string db)
        {
            try
            {
                MySqlConnectionStringBuilder csb = new MySqlConnectionStringBuilder();
                csb.Server = server;
                csb.Database = db;
                csb.UserID = userid;
                csb.Password = password;
                if (MySqlShared.ConnectionState) { MySqlShared.Connection.Close(); MySqlShared.checkConnection(); }
                // Every async, callback and sync call reads this one shared connection, so queries
                // started before this line finishes may use the old or the new one.
                MySqlShared.Connection = new MySqlConnection(csb.ConnectionString);
                MySqlShared.Connection.Open();
                // The state comes from a ping after Open, so OnOpenConnection fires only if the
                // server answered; a failed ping raises nothing at all.
                MySqlShared.checkConnection();
                if (MySqlShared.ConnectionState == true && OnOpenConnection != null) { OnOpenConnection(); }

            }
            catch (Exception ex)
            {
                raiseOnException(ex);
            }

        }


        /// <summary>
        /// Closes a connection to datatase asynchronously and raise OnCloseConnection event is done.
        /// Use OnException for exception handling. 
        /// </summary>
        public static void CloseConnection()
        {
            try
            {
                Thread t = new Thread(() => { lock (MySqlShared.ConnectionLock) { AsyncCloseConnection(); } });
                t.Start();
            }
            catch (Exception ex)
            {
                raiseOnException(ex);
            }
        }

        /// <summary>
        /// Closes only when the last check saw the connection alive; a connection that dropped
        /// since then is left as it is.
        /// </summary>
        private static void AsyncCloseConnection()
        {


            try
            {
                if (MySqlShared.ConnectionState) { MySqlShared.Connection.Close(); }
                MySqlShared.checkConnection();

                // OnCloseConnection fires only when the ping after closing fails, which also
                // covers a connection that was never opened.
                if (MySqlShared.ConnectionState == false && OnCloseConnection != null) { OnCloseConnection(); }
            }
            catch (Exception ex)
            {
                raiseOnException(ex);
            }

        }

        /// <summary>
        /// Executes a MySql command (select) asynchronously and raise OnExecuteReader event is done.
        /// Use OnException for exception handling. 
        /// </summary>
        public static void ExecuteReader(string query)
        {
            try
            {
                Thread t = new Thread(() => { lock (MySqlShared.ConnectionLock) { AsyncExecuteReader(query); } });
                t.Start();
            }
            catch (Exception ex)
            {
                raiseOnException(ex);
            }
        }
        /// <summary>
        /// The command runs on the shared connection; other async calls wait until the handler
        /// returns, and fail if it left the reader open.
        /// </summary>
        private static void AsyncExecuteReader(string query)
        {
            try
            {

                MySqlCommand cmd = new MySqlCommand(query, MySqlShared.Connection);
                // With no handler attached the query does not run; with one, closing the reader
                // falls to it, or to the catch here when the handler throws.
                if (OnExecuteReader != null)
                {
                    MySqlDataReader reader = cmd.ExecuteReader();
                    try { OnExecuteReader(reader); }
                    catch { reader.Close(); throw; }
                }

            }
            catch (Exception ex)
            {
                raiseOnException(ex);
            }
        }

        /// <summary>
        /// Executes a MySql command asynchronously and raise the OnExecuteQuery event with effected rows number.
        /// Use OnException for exception handling. 
        /// </summary>
        public static void ExecuteQuery(string query)
        {
            try
            {
                Thread t = new Thread(() => { lock (MySqlShared.ConnectionLock) { AsyncExecuteQuery(query); } });
                t.Start();
            }
            catch (Exception ex)
            {
                raiseOnException(ex);
            }
        }


        /// <summary>
        /// The handler receives the number of affected rows from ExecuteNonQuery.
        /// </summary>
        private static void AsyncExecuteQuery(string query)
        {
            try
            {
                MySqlCommand cmd = new MySqlCommand(query, MySqlShared.Connection);
                // With no handler attached the statement still runs, and its changes take effect
                // although no one is told.
                int rows = cmd.ExecuteNonQuery();
                if (OnExecuteQuery != null) { OnExecuteQuery(rows); }

            }
            catch (Exception ex)
            {
                raiseOnException(ex);
            }
        }

        /// <summary>
        /// Executes a MySql command asynchronously and raise the OnExecuteScalar event with a object "Sclar".
        /// Use OnException for exception handling. 
        /// </summary>
        public static void ExecuteScalar(string query)
        {
            try
            {
                Thread t = new Thread(() => { lock (MySqlShared.ConnectionLock) { AsyncExecuteScalar(query); } });
                t.Start();
            }
            catch (Exception ex)
            {
                raiseOnException(ex);
            }
        }



        private static void AsyncExecuteScalar(string query)
        {
            try
            {
                MySqlCommand cmd = new MySqlCommand(query, MySqlShared.Connection);
                // The handler may receive null when the query returns no rows.
                if (OnExecuteScalar != null) { OnExecuteScalar(cmd.ExecuteScalar()); }

            }
            catch (Exception ex)
            {
                raiseOnException(ex);
            }
        }


        /// <summary>
        /// Executes a MySql command (select) asynchronously and raise the OnExecuteFill event with given Dataset from a new DataAdapter from the selected returns rows.
        /// Use OnException for exception handling. 
        /// </summary>
        public static void ExecuteFill(string query)
        {
            try
            {
                Thread t = new Thread(() => { lock (MySqlShared.ConnectionLock) { AsyncExecuteFill(query); } });
                t.Start();
            }
            catch (Exception ex)
            {
                raiseOnException(ex);
            }
        }

        /// <summary>
        /// The adapter reads all rows before the event fires, so the handler gets a complete
        /// DataSet that does not depend on the connection.
        /// </summary>
        private static void AsyncExecuteFill(string query)
        {
            try
            {
                DataSet ds = new DataSet();
                MySqlDataAdapter da = new MySqlDataAdapter(new MySqlCommand(query, MySqlShared.Connection));
                da.Fill(ds);
                // With no handler attached the rows are loaded and then discarded.
                if (OnExecuteFill != null) { OnExecuteFill(ds); }

            }
            catch (Exception ex)
            {
                raiseOnException(ex);
            }

        }




    }
}
