using System;
using System.Threading;
using TALLADEX.Base;

namespace TALLADEX.Adapter
{
    /// <summary>
    /// Writes log entries to standard output. Every exception is swallowed here and in
    /// WriteLogMessage, so logging never throws to the caller.
    /// </summary>
    public class ConsoleLogger : ILogger
    {
        private Configuration configuration;

        public ConsoleLogger(Configuration configuration)
        {
            this.configuration = configuration;
        }

        /// <summary>
        /// A message passes when Force is set, when there is no configuration, or when its level is
        /// at or below the configured LogLevel.
        /// </summary>
        public void LogMessage(string context, string message, LogLevel logLevel, LogOptions logOptions)
        {
            try
            {
                // Always write this log message if it was requested with 'Always' option.
                // If '<None>' option was passed and logging was disabled in the settings, do nothing.
                // If '<None>' option was passed and logging is enabled in the settings, write to log.
                if ((logOptions & LogOptions.Force) == LogOptions.Force
                    || configuration == null
                    || logLevel <= configuration.LogLevel)
                {
                    WriteLogMessage(context, message, logLevel);
                }
            }
            catch (Exception)
            {
                // Ignore all errors.
            }
        }

        public void LogMessage(string context, string message, LogLevel logLevel)
        {
            LogMessage(context, message, logLevel, LogOptions.None);
        }

        private static void WriteLogMessage(string context, string message, LogLevel logLevel)
        {
            try
            {
                string nl = "\n";
                // Each entry is a header line, then the message, then a dashed rule, e.g. "[<ISO
                // 8601 time with offset>] [TID:5] [Error] [June5Node.June5Node]".
                Console.WriteLine(
                    "[{1:O}] [TID:{2}] [{3}] [{4}]{0}{5}{0}------------------------------",
                    nl,
                    DateTimeOffset.Now,
                    Thread.CurrentThread.ManagedThreadId,
                    logLevel,
                    context,
                    message.Replace("\n", nl));
            }
            catch (Exception)
            {
            }
        }
    }
}
