namespace DMCStack.Utils
{
    /// <summary>
    /// Lower values are more severe: a line is kept when its level is at or below the configured
    /// one.
    /// </summary>
    public enum LogLevel
    {
        OFF,
        CRITICAL,
        WARNING,
        INFO,
        DEBUG,
        ALL
    }
}
