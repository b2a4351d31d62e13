// Stand-in for the host program's logging service (Maps.LoggingService): it writes each entry as
// one console line with its level, the sender's type name and the message.
using System;

namespace Maps.LoggingService
{
    /// <summary>
    /// The host's log, as the plug-in calls it.
    /// </summary>
    public static class Log
    {
        public static void Info(object sender, string message) => Write("INFO", sender, message);

        public static void Warning(object sender, string message) => Write("WARNING", sender, message);

        public static void Trace(object sender, string message) => Write("TRACE", sender, message);

        private static void Write(string level, object sender, string message)
        {
            Console.WriteLine($"{level} {((sender as Type) ?? sender.GetType()).Name}: {message}");
        }
    }
}
