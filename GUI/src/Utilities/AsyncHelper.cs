using System;
using System.Threading;
using System.Threading.Tasks;

namespace lorretix.Utilities
{
    public static class AsyncHelper
    {
        static readonly TaskFactory Factory = new TaskFactory(CancellationToken.None, TaskCreationOptions.None, TaskContinuationOptions.None, TaskScheduler.Default);

        /// <summary>
        /// Runs the asynchronous function to its end and returns its result; it runs on the thread pool, so
        /// its continuations do not wait for the blocked calling thread.
        /// </summary>
        public static T RunSync<T>(Func<Task<T>> func) => Factory.StartNew(func).Unwrap().GetAwaiter().GetResult();
    }
}
