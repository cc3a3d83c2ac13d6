using BepInEx.Logging;

namespace QuZhongJianAccessibility
{
    /// <summary>
    /// Writes to the plug-in's log: Log at Debug level, LogAlways at Info level. BepInEx's own log
    /// settings decide whether Debug lines show.
    /// </summary>
    public static class DebugLogger
    {
        private static ManualLogSource _log;

        public static void Init(ManualLogSource log) => _log = log;

        public static void Log(string text) => _log?.LogDebug(text);

        public static void LogAlways(string text) => _log?.LogInfo(text);
    }
}
