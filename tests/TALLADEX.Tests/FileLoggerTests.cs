/*
 * Writes through FileLogger to the log file named by a fresh configuration and checks the line
 * format, filtering by level with its Force override, and the move of an oversized log to a .bak
 * file.
 */
using System.IO;
using TALLADEX.Adapter;
using TALLADEX.Base;
using Xunit;

namespace TALLADEX.Tests
{
    public class FileLoggerTests
    {
        [Fact]
        public void WritesTheMessageToTheNamedLog()
        {
            string name = DataFolder.NewName();
            new FileLogger(new Configuration(name)).LogMessage("Test.Context", "dough rising", LogLevel.Error);

            string log = File.ReadAllText(DataFolder.File(name, ".log"));
            Assert.Contains("[Error] [Test.Context]", log);
            Assert.Contains("dough rising", log);
        }

        [Fact]
        public void DropsMessagesAboveTheLevelUnlessForced()
        {
            string name = DataFolder.NewName();
            var logger = new FileLogger(new Configuration(name) { LogLevel = LogLevel.Warning });
            // Information is above the Warning threshold and is dropped; Debug is above it too,
            // but LogOptions.Force writes it anyway.
            logger.LogMessage("Test", "dropped message", LogLevel.Information);
            logger.LogMessage("Test", "forced message", LogLevel.Debug, LogOptions.Force);
            logger.LogMessage("Test", "warning message", LogLevel.Warning);

            string log = File.ReadAllText(DataFolder.File(name, ".log"));
            Assert.DoesNotContain("dropped message", log);
            Assert.Contains("forced message", log);
            Assert.Contains("warning message", log);
        }

        [Fact]
        public void MovesALogPastItsMaxSizeToBak()
        {
            string name = DataFolder.NewName();
            string path = DataFolder.File(name, ".log");
            // One byte over 1024*1024 is enough for LogMaxSize 1 to count the file as too large.
            File.WriteAllText(path, new string('x', 1024 * 1024 + 1));
            new FileLogger(new Configuration(name) { LogMaxSize = 1 }).LogMessage("Test", "fresh start", LogLevel.Error);

            // The old file moves whole to .bak, and the new log starts with only the fresh
            // message.
            Assert.Equal(1024 * 1024 + 1, new FileInfo(path + ".bak").Length);
            string log = File.ReadAllText(path);
            Assert.Contains("fresh start", log);
            Assert.DoesNotContain("xxx", log);
        }
    }
}
