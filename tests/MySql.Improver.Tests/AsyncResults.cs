using System.Collections.Concurrent;
using Xunit;

namespace MySql.Improver.Tests
{
    /// <summary>
    /// Collects what the async events, callbacks and OnException report on the worker threads, in
    /// the order they come.
    /// </summary>
    public abstract class AsyncResults
    {
        protected readonly BlockingCollection<object> results = new BlockingCollection<object>();

        /// <summary>
        /// Waits for the next result and fails the test when none comes in time.
        /// </summary>
        protected object Next()
        {
            Assert.True(results.TryTake(out object result, TestSettings.Timeout), "no result came in time");
            return result;
        }
    }
}
