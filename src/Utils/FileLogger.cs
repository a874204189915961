/*
 * Singleton logger that writes to a timestamped per-user file without holding callers up on disk
 * I/O. Log calls format a line, append it to a shared StringBuilder under a lock and set an event;
 * a background thread wakes, takes and clears the buffer under the same lock, then appends the
 * text to the file. Construction creates the log folder, reads the level from UserSettings, starts
 * the thread and removes old files; Stop lets the thread end once the buffer is drained.
 */
using System;
using System.Text;
using System.IO;
using System.Threading;

namespace DMCStack.Utils
{
    public sealed class FileLogger : DMCStack.Utils.ILog
    {
        private const int InitialBufferSize = 2048;
        private static readonly FileLogger instance = new FileLogger();
        private LogLevel currentLevel;
        private string fileName;
        private StringBuilder localBuffer;

        public static FileLogger Instance
        {
            get { return instance; }
        }

        public string LogFile
        {
            get { return fileName; }
        }

        private FileLogger()
        {
            if (!Directory.Exists(Path.Combine(UserSettings.Instance.UserApplicationDirectory, string.Format(@"User\{0}\Log\", UserInfo.UserName))))
                Directory.CreateDirectory(Path.Combine(UserSettings.Instance.UserApplicationDirectory, string.Format(@"User\{0}\Log\", UserInfo.UserName)));

            // Parsing ignores case; an unknown level name throws here, and because the instance is
            // built in a static initializer the failure surfaces as a TypeInitializationException
            // on first use.
            currentLevel = (LogLevel)Enum.Parse(typeof(LogLevel), UserSettings.Instance.LogLevel, true);

            fileName = Path.Combine(UserSettings.Instance.UserApplicationDirectory, string.Format(@"User\{0}\Log\SmartShareDMCLog_{1:yyyyMMdd_HHmmss}.txt", UserInfo.UserName,DateTime.Now));
            localBuffer = new StringBuilder(InitialBufferSize);
            evtWrite = new AutoResetEvent(false);
            // Field initializers run before this body, so run is already true when the thread
            // starts.
            thread = new Thread(ThreadFlushProc);
            // A background thread doesn't keep the process alive; text still buffered when the
            // process exits without Stop is not written.
            thread.IsBackground = true;
            thread.Start();
            LogFileDelete();
                
        }

        public LogLevel Level
        { 
            get { return currentLevel; }
        }

        private bool run = true;

        private AutoResetEvent evtWrite;

        private Thread thread;

        public void Stop()
        {
            run = false;
            evtWrite.Set();
        }

        private void ThreadFlushProc(object state)
        {
            // After Stop the loop goes on until lines buffered meanwhile are written too.
            while (run || localBuffer.Length > 0)
            {
                // An AutoResetEvent merges several Set calls made before the thread wakes into one
                // wake-up, which is enough because each pass drains the whole buffer.
                evtWrite.WaitOne();
                string content = string.Empty;
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(localBuffer, ref lockTaken);

                    content = localBuffer.ToString();
                    localBuffer.Length = 0;
                }
                finally
                {
                    if (lockTaken)
                        Monitor.Exit(localBuffer);
                }
                // The file is written outside the lock so loggers aren't held up by disk access;
                // it is opened in append mode and closed on each pass, and a failed write discards
                // that batch.
                try
                {
                    using (StreamWriter sw = new StreamWriter(fileName, true))
                    {
                        if (content.Length > 0)
                            sw.Write(content);
                    }
                }
                catch
                {
                }
            }
        }

        private void WriteLog(LogLevel level, string message)
        {
            try
            {
                // A message is kept only when its level's enum value is at most the configured
                // one.
                if (level <= currentLevel)
                {
                    bool lockTaken = false;
                    try
                    {
                        Monitor.Enter(localBuffer, ref lockTaken);

                        // Each entry is one CRLF-terminated line: local time to the millisecond,
                        // the level name, then the message.
                        localBuffer.AppendFormat("{0:yyyy-MM-dd HH:mm:ss.fff} ", System.DateTime.Now);
                        localBuffer.AppendFormat("{0} ", level);
                        localBuffer.AppendFormat("{0}", message);
                        localBuffer.AppendFormat("\r\n");
                    }
                    finally
                    {
                        if (lockTaken)
                            Monitor.Exit(localBuffer);
                    }
                    evtWrite.Set();
                }
            }
            catch (Exception)
            { }
        }

        public void LogFileDelete()
        {
            if (!Directory.Exists(Path.Combine(UserSettings.Instance.UserApplicationDirectory, string.Format(@"User\{0}\Log\", UserInfo.UserName))))
                return;
            string[] files = Directory.GetFiles(Path.Combine(UserSettings.Instance.UserApplicationDirectory, string.Format(@"User\{0}\Log\", UserInfo.UserName)));
            foreach (string file in files)
            {
                DateTime dt = File.GetLastWriteTime(file);
                // Deletes any file in the log folder last written more than two days ago, e.g. one
                // last written 49 hours earlier; newer files, including the current log, stay.
                if (DateTime.Now.CompareTo(dt.AddDays(2)) > 0)
                    File.Delete(file);
            }
        }

        public void Log(LogLevel level, string message)
        {
            WriteLog(level, message);
        }

        public void Log(LogLevel level, string format, params object[] args)
        {
            WriteLog(level, string.Format(format, args));
        }

        public void Log(LogLevel level, Exception e)
        {
            WriteLog(level, e.ToString());
        }

        public void Log(LogLevel level, string message, Exception e)
        {
            WriteLog(level, string.Format("{0} {1}", message, e.ToString()));
        }
    }
}
