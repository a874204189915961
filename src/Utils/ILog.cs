using System;

namespace DMCStack.Utils
{
    /// <summary>
    /// Logging sink used throughout the stack; FileLogger is the implementation.
    /// </summary>
    public interface ILog
    {
        void Log(LogLevel level, string message);

        void Log(LogLevel level, string format, params object[] args);

        void Log(LogLevel level, Exception e);

        void Log(LogLevel level, string message, Exception e);
    }
}
