/*
 * Builds FileLogger instances the way the process does on first use, after setting LogLevel on the
 * shared UserSettings singleton, then checks which lines reach the log file and how bad formats
 * and unknown levels fail.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using DMCStack.Utils;
using Xunit;

namespace DMCStack.Tests
{
    public class FileLoggerTests
    {
        /// <summary>
        /// A logger as the process gets it on first use, reading the LogLevel setting.
        /// </summary>
        private static FileLogger NewLogger(string level)
        {
            UserSettings.Instance.LogLevel = level;
            // Passing true lets Activator call the non-public parameterless constructor; an
            // exception thrown there arrives wrapped in TargetInvocationException, as the second
            // test expects.
            return (FileLogger)Activator.CreateInstance(typeof(FileLogger), true);
        }

        [Fact]
        public void LinesAtOrBelowTheLevelAreWrittenAndOthersDropped()
        {
            FileLogger logger = NewLogger("info");
            string mark = Guid.NewGuid().ToString("N");
            logger.Log(LogLevel.DEBUG, "dropped " + mark);
            logger.Log(LogLevel.INFO, "kept {0}", mark);
            logger.Log(LogLevel.CRITICAL, "failed " + mark, new InvalidOperationException("boom"));

            string text = string.Empty;
            // Polls up to 50 times at 100 ms, about five seconds, until the CRITICAL line shows
            // up, since the file may not hold the lines yet when Log returns.
            for (int i = 0; i < 50 && !text.Contains("failed " + mark); i++)
            {
                Thread.Sleep(100);
                text = File.Exists(logger.LogFile) ? File.ReadAllText(logger.LogFile) : string.Empty;
            }
            logger.Stop();

            Assert.StartsWith(UserSettings.Instance.UserApplicationDirectory + string.Format(@"User\{0}\Log\", UserInfo.UserName), logger.LogFile);
            Assert.Contains("INFO kept " + mark, text);
            // The exception follows the message as its type name and message.
            Assert.Contains("CRITICAL failed " + mark + " System.InvalidOperationException: boom", text);
            Assert.DoesNotContain("dropped " + mark, text);
        }

        [Fact]
        public void BadFormatsAndLevelsFail()
        {
            FileLogger logger = NewLogger("OFF");
            logger.Stop();
            // The format is still applied when the logger is stopped and the level is OFF, so two
            // placeholders with one argument throw.
            Assert.Throws<FormatException>(() => logger.Log(LogLevel.DEBUG, "{0} {1}", "one"));

            TargetInvocationException e = Assert.Throws<TargetInvocationException>(() => NewLogger("LOUD"));
            Assert.IsType<ArgumentException>(e.InnerException);
        }
    }
}
