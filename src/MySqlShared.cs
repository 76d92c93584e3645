using MySql.Data.MySqlClient;
using System.Data;




namespace MySql.Improver
{
    /// <summary>
    /// Holds the one connection used by every class in this library; the async classes take
    /// ConnectionLock on each worker thread, MySqlSync does not.
    /// </summary>
    public static class MySqlShared
    {
        private static MySqlConnection connection_;

        /// <summary>
        /// The used MySql connection to the database
        /// </summary>
        public static MySqlConnection Connection
        {
            get { return connection_; }
            set { connection_ = value; }
        }
        /// <summary>
        /// Held by each async worker while it uses the connection, so async calls run one at a time.
        /// </summary>
        internal static readonly object ConnectionLock = new object();

        /// <summary>
        /// Cached result of the last ping; it changes only in checkConnection, so a connection that
        /// drops later still reads true.
        /// </summary>
        private static bool ConnectionOpened = false;

        /// <summary>
        /// Whether the connection answered at the last check.
        /// </summary>
        public static bool ConnectionState
        { get { return ConnectionOpened; } }

        internal static void checkConnection()
        {
            // A null connection counts as not open. Ping contacts the server, so each check costs
            // a round trip.
            ConnectionOpened = Connection != null && Connection.Ping();
        }





    }
}
