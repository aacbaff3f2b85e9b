// Stand-in for Unity's Application, NetworkReachability and SystemInfo. The data folder is the
// setting GAME_DATA_PATH (read at each call; default ./GameData); Quit() only sets
// EngineLoop.QuitRequested for the host to read.
using System;
using System.IO;

namespace UnityEngine
{
    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        /// <summary>Raised for every Debug message (also when Debug output is switched off).</summary>
        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
            logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
        }

        /// <summary>GAME_DATA_PATH (default "GameData" under the current directory); created if missing.</summary>
        public static string persistentDataPath
        {
            get
            {
                var p = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                if (string.IsNullOrEmpty(p)) p = Path.Combine(Directory.GetCurrentDirectory(), "GameData");
                p = Path.GetFullPath(p);
                Directory.CreateDirectory(p);
                return p;
            }
        }

        public static string temporaryCachePath
        {
            get
            {
                var p = Path.Combine(persistentDataPath, "Cache");
                Directory.CreateDirectory(p);
                return p;
            }
        }

        public static string dataPath => AppContext.BaseDirectory.TrimEnd('/', '\\');
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");

        /// <summary>EngineLoop.InternetReachability (default ReachableViaLocalAreaNetwork).</summary>
        public static NetworkReachability internetReachability => EngineLoop.InternetReachability;

        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static bool isMobilePlatform => true;
        public static bool isFocused => true;
        public static RuntimePlatform platform => RuntimePlatform.Android;
        public static string version => "1.0";
        public static string identifier => "com.example.game";
        public static string productName => "Game";
        public static string companyName => "Example";
        public static string unityVersion => "2017.4.0f1";
        public static SystemLanguage systemLanguage => SystemLanguage.English;
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }

        /// <summary>Sets EngineLoop.QuitRequested; the host ends the program.</summary>
        public static void Quit() => EngineLoop.QuitRequested = true;
        public static void Quit(int exitCode) => Quit();

        public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);
    }

    public enum SystemLanguage
    {
        Afrikaans = 0, Arabic = 1, Basque = 2, Belarusian = 3, Bulgarian = 4, Catalan = 5, Chinese = 6, Czech = 7,
        Danish = 8, Dutch = 9, English = 10, Estonian = 11, Faroese = 12, Finnish = 13, French = 14, German = 15,
        Greek = 16, Hebrew = 17, Hungarian = 18, Icelandic = 19, Indonesian = 20, Italian = 21, Japanese = 22, Korean = 23,
        Latvian = 24, Lithuanian = 25, Norwegian = 26, Polish = 27, Portuguese = 28, Romanian = 29, Russian = 30,
        SerboCroatian = 31, Slovak = 32, Slovenian = 33, Spanish = 34, Swedish = 35, Thai = 36, Turkish = 37,
        Ukrainian = 38, Vietnamese = 39, ChineseSimplified = 40, ChineseTraditional = 41, Unknown = 42
    }

    public static class SystemInfo
    {
        static readonly object s_lock = new object();
        static string s_idPath, s_id;

        /// <summary>A stable id kept in "DeviceId.txt" under persistentDataPath (made once).</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                var path = Path.Combine(Application.persistentDataPath, "DeviceId.txt");
                lock (s_lock)
                {
                    if (path == s_idPath && s_id != null && File.Exists(path)) return s_id;
                    string id = File.Exists(path) ? File.ReadAllText(path).Trim() : "";
                    if (id.Length == 0)
                    {
                        id = Guid.NewGuid().ToString("N");
                        File.WriteAllText(path, id);
                    }
                    s_idPath = path;
                    s_id = id;
                    return id;
                }
            }
        }

        public static string deviceModel => "StandIn Device";
        public static string deviceName => "StandIn";
        public static string operatingSystem => "Android OS 8.0.0 / API-26";
        public static int systemMemorySize => 4096;
        public static int processorCount => Environment.ProcessorCount;
    }
}
