using System;
using Xunit;

// Every class shares the one static connection in MySqlShared, so tests must not run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MySql.Improver.Tests
{
    /// <summary>
    /// The server the tests run against; the defaults are the database and user that .ci/run creates.
    /// </summary>
    internal static class TestSettings
    {
        public static readonly string Server = Environment.GetEnvironmentVariable("IMPROVER_SERVER") ?? "localhost";
        public static readonly string User = Environment.GetEnvironmentVariable("IMPROVER_USER") ?? "improver";
        public static readonly string Password = Environment.GetEnvironmentVariable("IMPROVER_PASSWORD") ?? "improver_pw";
        public static readonly string Database = Environment.GetEnvironmentVariable("IMPROVER_DATABASE") ?? "improver_test";

        /// <summary>
        /// How long an async test waits for its event or callback.
        /// </summary>
        public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);
    }
}
