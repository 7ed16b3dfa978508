using System;
using System.Threading.Tasks;

namespace CrowdControl
{
    /// <summary>
    /// Writes the mod's log lines to standard error, one line each.
    /// </summary>
    public static class Log
    {
        public static void Message(string message)
        {
            Console.Error.WriteLine(message);
        }

        public static void Error(Exception exception)
        {
            Console.Error.WriteLine($"Error: {exception.GetType().FullName}: {exception.Message}");
        }

        /// <summary>
        /// Lets the task run on without waiting for it; a fault it ends in is logged.
        /// </summary>
        public static void Forget(this Task task)
        {
            task.ContinueWith(t => Error(t.Exception.GetBaseException()), TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
