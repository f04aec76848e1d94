// Stand-in for Unity (absent here): Application, facts about the running program.
using System;

namespace UnityEngine
{
    public static partial class Application
    {
        public static bool isBatchMode => false;
        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static bool isFocused => true;
        public static string version => "1.0";
        public static string unityVersion => "2021.3.33f1";
        public static string productName => "Risk of Rain 2";
        public static string dataPath => AppContext.BaseDirectory;
        public static string persistentDataPath => AppContext.BaseDirectory;
        public static string streamingAssetsPath => System.IO.Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        public static int targetFrameRate { get; set; } = -1;
        public static event Action quitting;
        public static void Quit() => quitting?.Invoke();
    }
}
