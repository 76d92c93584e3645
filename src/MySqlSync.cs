using MySql.Data.MySqlClient;
using System;
using System.Data;




namespace MySql.Improver
{
    /// <summary>
    /// Runs on the caller's thread and signals errors through OnException plus a fallback return
    /// value instead of throwing.
    /// </summary>
    public static class MySqlSync
    {
        public class EventHandlers
        {

            public delegate void OnExceptionEventHandler(Exception ex);
        }
        /// <summary>
        /// Occurs when a error occurs.
        /// </summary>
        public static event EventHandlers.OnExceptionEventHandler OnException;

        /// <summary>
        /// With no handler attached, errors show only as the fallback return values.
        /// </summary>
        private static void raiseOnException(Exception ex)
        {
            if (OnException != null) { OnException(ex); }
        }



        /// <summary>
        /// Opens a connection to datatase synchronously with the wait flag and all indormations.
        /// Use OnException for exception handling.
        /// </summary>
        /// <returns>If all goes fine "true" else there is a exception and "false"</returns>
        /// <param name="server">Address of the server to connect to</param>
        /// <param name="userid">userid to authenticate for</param>
        /// <param name="password">password to authenticate for</param>
        ///  <param name="db">database to connect to</param>
        public static bool OpenConnection(string server, string userid, string password, string db = "")
        {
            // Closes the previous connection, if the last check saw it alive, before replacing it.
            try
            {
                MySqlConnectionStringBuilder csb = new MySqlConnectionStringBuilder();
                csb.Server = server;
                csb.Database = db;
                csb.UserID = userid;
                csb.Password = password;
                if (MySqlShared.ConnectionState) { MySqlShared.Connection.Close(); MySqlShared.checkConnection(); }
                MySqlShared.Connection = new MySqlConnection(csb.ConnectionString);
                MySqlShared.Connection.Open();
                MySqlShared.checkConnection();

                return MySqlShared.ConnectionState;
            }
            catch (Exception ex)
            {
                raiseOnException(ex);
                return false;
            }

        }


        /// <summary>
        /// Closes the connection to datatase synchronously with the wait flag and all indormations.
        /// Use OnException for exception handling. 
        /// <returns>If all goes fine "true" else there is a exception and "false"</returns>
        /// </summary>
        public static bool CloseConnection()
        {
            try
            {
                // Closes only if the last check saw the connection alive.
                if (MySqlShared.ConnectionState) { MySqlShared.Connection.Close(); }
                MySqlShared.checkConnection();

                // Closed when the connection no longer answers.
                return !MySqlShared.ConnectionState;
            }
            catch (Exception ex)
            {
                raiseOnException(ex);
                return false;
            }

        }

        /// <summary>
       /// Executes a MySql command (select) synchronously with the wait flag and all indormations.
        /// Use OnException for exception handling.
       /// </summary>
       /// <returns>If all goes fine the reader else there is a exception and a "null"</returns>
        public static MySqlDataReader ExecuteReader(string query)
        {
            try
            {
                MySqlCommand cmd = new MySqlCommand(query, MySqlShared.Connection);
                // The caller must close the returned reader before other commands run on the
                // shared connection.
                return cmd.ExecuteReader();
            }
            catch (Exception ex)
            {
                raiseOnException(ex);
                return null;
            }
        }

        /// <summary>
        /// Executes a MySql command  synchronously with the wait flag and all indormations.
        /// Use OnException for exception handling.
        /// </summary>
        /// <returns>If all goes fine the number of the effected rows else there is a exception and a "-1"</returns>
        public static int ExecuteQuery(string query)
        {
            try
            {
                MySqlCommand cmd = new MySqlCommand(query, MySqlShared.Connection);
                return cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                raiseOnException(ex);
                // -1 is the only error signal here; a successful statement returns 0 or more
                // affected rows.
                return -1;
            }
        }

        /// <summary>
        /// Executes a MySql command (select) synchronously with the wait flag and all indormations.
        /// Use OnException for exception handling.
        /// </summary>
        /// <returns>If all goes fine the scalar "object" else there is a exception and a "null"</returns>
        public static object ExecuteScalar(string query)
        {
            try
            {
                MySqlCommand cmd = new MySqlCommand(query, MySqlShared.Connection);
                return cmd.ExecuteScalar();
            }
            catch (Exception ex)
            {
                raiseOnException(ex);
                // null is ambiguous: it also comes back when a successful query returns no rows.
                return null;
            }
        }


        /// <summary>
        /// Executes a MySql command (select) synchronously and resturn given Dataset from a new DataAdapter from the selected returns rows.
        /// Use OnException for exception handling.
        /// </summary>
        /// <returns>If all goes fine the DataSet else there is a exception and a "null"</returns>
        public static DataSet ExecuteFill(string query)
        {
            try
            {
                // The adapter uses the shared connection and loads all rows before returning.
                MySqlDataAdapter da = new MySqlDataAdapter(new MySqlCommand(query, MySqlShared.Connection));
                DataSet ds = new DataSet();
                da.Fill(ds);
                return ds;

            }
            catch (Exception ex)
            {
                raiseOnException(ex);
                return null;
            }

        }






    }
}
