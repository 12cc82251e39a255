/// <summary>
/// Holds one NLog logger, created once during static initialization, plus two zero-initialized
/// counters.
/// </summary>
static class LoggerHolder
{
    internal static long EventSequence = 0L;
    internal static readonly global::NLog.Logger Log = LoggerHolder.CreateLogger();
    internal static int Count = 0;
    internal static global::NLog.Logger CreateLogger()
    {
        // NLog names this logger after the calling class, LoggerHolder.
        return global::NLog.LogManager.GetCurrentClassLogger();
    }
}
