/*
 * Routes mod logging through one BepInEx ManualLogSource, which Init must store before any other
 * method runs; Trace writes at debug level, the same as Debug.
 */
using BepInEx.Logging;

namespace PhainonMod
{
    internal static class Log
    {
        private static ManualLogSource _log;
        /// <summary>
        /// Called from the plugin's Awake with its Logger, before any setup step can log.
        /// </summary>
        internal static void Init(ManualLogSource log)
        {
            _log = log;
        }
        internal static void Debug(object data) => _log.LogDebug(data);
        internal static void Info(object data) => _log.LogInfo(data);
        internal static void Trace(object data) => _log.LogDebug(data);
        internal static void Message(object data) => _log.LogMessage(data);
        internal static void Warning(object data) => _log.LogWarning(data);
        internal static void Error(object data) => _log.LogError(data);
        internal static void Fatal(object data) => _log.LogFatal(data);
    }
}
