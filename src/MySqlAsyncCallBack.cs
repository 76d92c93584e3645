using System;
using MySql.Data.MySqlClient;
using System.Data;
using System.Threading;

namespace MySql.Improver
{
    /// <summary>
    /// Same as MySqlAsyncEvent, except each call's result goes to the delegate passed with that
    /// call; the delegate runs on the worker thread.
    /// </summary>
    public static class MySqlAsyncCallBack
    {
        public class EventHandlers
        {

            public delegate void OnExceptionEventHandler(Exception ex);
        }
        public class CallBacks
        {
            public delegate void ExecuteReaderCallBack(MySqlDataReader reader);
            public delegate void ExecuteScalarCallBack(object obj);
            public delegate void ExecuteQueryCallBack(int i);
            public delegate void ExecuteFillCallBack(DataSet ds);
            public delegate void ConnectionCallBack();
        }
        /// <summary>
        /// Occurs when a error occurs.
        /// </summary>
        public static event EventHandlers.OnExceptionEventHandler OnException;

        /// <summary>
        /// Errors, including those thrown inside a callback, come here; with no handler attached
        /// they are lost.
        /// </summary>
        private static void raiseOnException(Exception ex)
        {
            if (OnException != null) { OnException(ex); }
        }



        /// <summary>
        /// Opens a connection to datatase asynchronously and the RaiseCallBack receives a CallBackMethod as CallBack.
        /// Use OnException for exception handling.
        /// </summary>
        /// <param name="CallBackMethod">CallBack of containing delegats of the specified arguments and return types</param>
        /// <param name="server">address of the server to connect to</param>
        /// <param name="userid">userid to authenticate for</param>
        /// <param name="password">password to authenticate for</param>
        ///  <param name="db">database to connect to</param>
        public static void OpenConnection(CallBacks.ConnectionCallBack CallBackMethod, string server, string userid, string password, string db = "")
        {
            // Only failures to create or start the thread are caught here; connection errors are
            // reported from the worker thread.
            try
            {
                Thread t = new Thread(() => { lock (MySqlShared.ConnectionLock) { AsyncOpenConnection(CallBackMethod, server, userid, password, db); } });
                t.Start();
            }
            catch (Exception ex)
            {
                raiseOnException(ex);
            }
        }

        /// <summary>
        /// cb is called without a null check, so passing null turns a successful open into an
        /// exception reported through OnException.
        /// </summary>
        private static void AsyncOpenConnection(CallBacks.ConnectionCallBack cb, string server, string userid, string password, string db)
        {
            try
            {
                MySqlConnectionStringBuilder csb = new MySqlConnectionStringBuilder();
                csb.Server = server;
                csb.Database = db;
                csb.UserID = userid;
                csb.Password = password;
                // Overwrites the connection shared with MySqlAsyncEvent and MySqlSync, closing the
                // previous one first if the last check saw it alive.
                if (MySqlShared.ConnectionState) { MySqlShared.Connection.Close(); MySqlShared.checkConnection(); }
                MySqlShared.Connection = new MySqlConnection(csb.ConnectionString);
                MySqlShared.Connection.Open();
                MySqlShared.checkConnection();
                // The callback runs only if a ping after opening succeeds; otherwise nothing is
                // reported.
                if (MySqlShared.ConnectionState == true) { cb(); }

            }
            catch (Exception ex)
            {
                raiseOnException(ex);
            }

        }


        /// <summary>
        /// Closes a connection to datatase asynchronously and the RaiseCallBack receives a CallBackMethod as CallBack.
        /// Use OnException for exception handling. 
        /// </summary>
        /// <param name="CallBackMethod">CallBack of containing delegats of the specified arguments and return types</param>
        public static void CloseConnection(CallBacks.ConnectionCallBack CallBackMethod)
        {
            try
            {
                Thread t = new Thread(() => { lock (MySqlShared.ConnectionLock) { AsyncCloseConnection(CallBackMethod); } });
                t.Start();
            }
            catch (Exception ex)
            {
                raiseOnException(ex);
            }
        }

        /// <summary>
        /// Closes only when the last check saw the connection alive, then pings to confirm it is
        /// down before calling back.
        /// </summary>
        private static void AsyncCloseConnection(CallBacks.ConnectionCallBack cb)
        {


            try
            {
                if (MySqlShared.ConnectionState) { MySqlShared.Connection.Close(); }
                MySqlShared.checkConnection();

                // Also calls back when no connection was ever opened, because the ping check then
                // reports false.
                if (MySqlShared.ConnectionState == false) { cb(); }
            }
            catch (Exception ex)
            {
                raiseOnException(ex);
            }

        }

        /// <summary>
        /// Executes a MySql command (select) asynchronously and the RaiseCallBack receives a CallBackMethod as CallBack.
        /// Use OnException for exception handling.
        /// </summary>
        /// <param name="CallBackMethod">CallBack of containing delegats of the specified arguments and return types</param>
        public static void ExecuteReader(CallBacks.ExecuteReaderCallBack CallBackMethod, string query)
        {
            try
            {
                Thread t = new Thread(() => { lock (MySqlShared.ConnectionLock) { AsyncExecuteReader(CallBackMethod, query); } });
                t.Start();
            }
            catch (Exception ex)
            {
                raiseOnException(ex);
            }
        }
        /// <summary>
        /// The reader stays open on the shared connection until the callback closes it; other
        /// async calls wait until the callback returns.
        /// </summary>
        private static void AsyncExecuteReader(CallBacks.ExecuteReaderCallBack cb, string query)
        {
            try
            {

                MySqlCommand cmd = new MySqlCommand(query, MySqlShared.Connection);
                // An exception thrown by the callback closes the reader, then is caught below and
                // reported as if the query had failed.
                MySqlDataReader reader = cmd.ExecuteReader();
                try { cb(reader); }
                catch { reader.Close(); throw; }

            }
            catch (Exception ex)
            {
                raiseOnException(ex);
            }
        }

        /// <summary>
        /// Executes a MySql command asynchronously and the RaiseCallBack receives a CallBackMethod as CallBack.
        /// Use OnException for exception handling.
        /// </summary>
        /// <param name="CallBackMethod">CallBack of containing delegats of the specified arguments and return types</param>
        public static void ExecuteQuery(CallBacks.ExecuteQueryCallBack CallBackMethod, string query)
        {
            try
            {
                Thread t = new Thread(() => { lock (MySqlShared.ConnectionLock) { AsyncExecuteQuery(CallBackMethod, query); } });
                t.Start();
            }
            catch (Exception ex)
            {
                raiseOnException(ex);
            }
        }


        private static void AsyncExecuteQuery(CallBacks.ExecuteQueryCallBack cb, string query)
        {
            try
            {
                MySqlCommand cmd = new MySqlCommand(query, MySqlShared.Connection);
                // The callback receives the number of affected rows.
                cb(cmd.ExecuteNonQuery());

            }
            catch (Exception ex)
            {
                raiseOnException(ex);
            }
        }

        /// <summary>
        /// Executes a MySql command (select) asynchronously and the RaiseCallBack receives a CallBackMethod as CallBack.
        /// Use OnException for exception handling.
        /// </summary>
        /// <param name="CallBackMethod">CallBack of containing delegats of the specified arguments and return types</param>
        public static void ExecuteScalar(CallBacks.ExecuteScalarCallBack CallBackMethod, string query)
        {
            try
            {
                Thread t = new Thread(() => { lock (MySqlShared.ConnectionLock) { AsyncExecuteScalar(CallBackMethod, query); } });
                t.Start();
            }
            catch (Exception ex)
            {
                raiseOnException(ex);
            }
        }



        private static void AsyncExecuteScalar(CallBacks.ExecuteScalarCallBack cb, string query)
        {
            try
            {
                MySqlCommand cmd = new MySqlCommand(query, MySqlShared.Connection);
                // The callback may receive null when the query returns no rows.
                cb(cmd.ExecuteScalar());

            }
            catch (Exception ex)
            {
                raiseOnException(ex);
            }
        }


        /// <summary>
        /// Executes a MySql command (select) asynchronously and the RaiseCallBack receives a CallBackMethod as CallBack.
        /// Use OnException for exception handling.
        /// </summary>
        /// <param name="CallBackMethod">CallBack of containing delegats of the specified arguments and return types</param>
        public static void ExecuteFill(CallBacks.ExecuteFillCallBack CallBackMethod, string query)
        {
            try
            {
                Thread t = new Thread(() => { lock (MySqlShared.ConnectionLock) { AsyncExecuteFill(CallBackMethod, query); } });
                t.Start();
            }
            catch (Exception ex)
            {
                raiseOnException(ex);
            }
        }

        /// <summary>
        /// The DataSet is fully loaded before the callback, so it stays usable after the connection
        /// closes.
        /// </summary>
        private static void AsyncExecuteFill(CallBacks.ExecuteFillCallBack cb, string query)
        {
            try
            {
                DataSet ds = new DataSet();
                MySqlDataAdapter da = new MySqlDataAdapter(new MySqlCommand(query, MySqlShared.Connection));
                da.Fill(ds);
                cb(ds);

            }
            catch (Exception ex)
            {
                raiseOnException(ex);
            }

        }






    }
}
