// Stand-in for Unity's UnityEngine.Application: a desktop player (not the editor, not mobile); the host sets the data path and version.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        static string dataPath = Environment.GetEnvironmentVariable("GAME_DATA_PATH")
            ?? Path.Combine(Path.GetTempPath(), "slime-game-data");
        static string appVersion = "3.2.0";
        static int frameRate = -1;

        public static bool isEditor { get { return false; } }
        public static bool isMobilePlatform { get { return false; } }

        public static int targetFrameRate
        {
            get { return frameRate; }
            set { frameRate = value; }
        }

        /// <summary>The app's version; the host may set it (Unity's is read-only).</summary>
        public static string version
        {
            get { return appVersion; }
            set { appVersion = value; }
        }

        /// <summary>Where PlayerPrefs are saved; the host may set it (default: $GAME_DATA_PATH or a temp folder).</summary>
        public static string persistentDataPath
        {
            get { return dataPath; }
            set { dataPath = value; }
        }

        internal static void RaiseLogMessage(string condition, string stackTrace, LogType type)
        {
            LogCallback handler = logMessageReceived;
            if (handler != null)
                handler(condition, stackTrace, type);
        }
    }
}
