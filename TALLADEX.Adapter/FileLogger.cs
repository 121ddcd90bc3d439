using System;
using System.IO;
using System.Text;
using System.Threading;
using TALLADEX.Base;

namespace TALLADEX.Adapter
{
    /// <summary>
    /// Appends log entries to the file for this configuration's name. Once the file grows past the
    /// size limit, it is moved to a single ".bak" copy.
    /// </summary>
    public class FileLogger : ILogger
    {
        private Configuration configuration;
        private static readonly object writeLock = new object();

        public FileLogger(Configuration configuration)
        {
            this.configuration = configuration;
        }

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
                    string logFilePath = Misc.GetLogFilePath(configuration?.Name);
                    // With no configuration the limit is 10 MB, i.e. 10 * 1024 * 1024 = 10485760
                    // bytes. A configured 0 turns rollover off.
                    ulong logMaxSize = (configuration != null ? configuration.LogMaxSize : 10) * 1024 * 1024; // convert max size from MB to bytes
                    try
                    {
                        if (logMaxSize > 0)
                        {
                            // Get the log file size.
                            FileInfo fi = new FileInfo(logFilePath);
                            // FileInfo.Length throws FileNotFoundException while the file does not
                            // exist yet. The catch below treats that as nothing to roll over.
                            if ((ulong)fi.Length > logMaxSize)
                            {
                                // If the log file is above the maximum allowed size, rename it into a backup file and create a new one.
                                string logBackupFilePath = logFilePath + ".bak";
                                // The old backup must be removed first because File.Move fails
                                // when the target exists. File.Delete does not throw for a missing
                                // file.
                                File.Delete(logBackupFilePath);
                                File.Move(logFilePath, logBackupFilePath);
                            }
                        }
                    }
                    catch (FileNotFoundException)
                    {
                        // If user has just deleted the log file, then there is no backup to delete; just proceed with writing the log message
                    }
                    // Any rollover error other than a missing file goes to the outer catch, and
                    // this message is then not written.
                    WriteLogMessage(logFilePath, context, message, logLevel);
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

        private static void WriteLogMessage(string logFilePath, string context, string message, LogLevel logLevel)
        {
            try
            {
                lock (writeLock) // one thread at a time: a second open of the log file would fail
                using (FileStream lgOut = new FileStream(logFilePath, FileMode.Append))
                using (StreamWriter lgWrt = new StreamWriter(lgOut, new UTF8Encoding()))
                {
                    // The writer is created with new UTF8Encoding(), so no byte-order mark is
                    // written. Line breaks inside the message become the writer's NewLine.
                    lgWrt.WriteLine(
                        "[{1:O}] [TID:{2}] [{3}] [{4}]{0}{5}{0}------------------------------",
                        lgWrt.NewLine,
                        DateTimeOffset.Now,
                        Thread.CurrentThread.ManagedThreadId,
                        logLevel,
                        context,
                        message.Replace("\n", lgWrt.NewLine));
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
