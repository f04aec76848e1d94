// Stand-in for BepInEx (absent here): a named log source writing "[Level:Source] message" lines to Console.Out.
using System;

namespace BepInEx.Logging
{
    public partial class ManualLogSource : IDisposable
    {
        public string SourceName { get; }
        public event Action<LogLevel, object> LogEvent;

        public ManualLogSource(string sourceName) { SourceName = sourceName; }

        public void Log(LogLevel level, object data)
        {
            LogEvent?.Invoke(level, data);
            // BepInEx only raises LogEvent for its registered listeners; this stub also writes
            // every line straight to Console.Out.
            Console.Out.WriteLine($"[{level}:{SourceName}] {data}");
        }

        public void LogFatal(object data) => Log(LogLevel.Fatal, data);
        public void LogError(object data) => Log(LogLevel.Error, data);
        public void LogWarning(object data) => Log(LogLevel.Warning, data);
        public void LogMessage(object data) => Log(LogLevel.Message, data);
        public void LogInfo(object data) => Log(LogLevel.Info, data);
        public void LogDebug(object data) => Log(LogLevel.Debug, data);

        public void Dispose() => BepInEx.Logging.Logger.Sources.Remove(this);
    }
}
