// Stand-in for Unity's Application, NetworkReachability and SystemInfo. The data folder is the
// setting GAME_DATA_PATH (read at each call; default ./GameData); Quit() only sets
// EngineLoop.QuitRequested for the host to read.
using System;
using System.IO;

namespace UnityEngine
{
    public enum NetworkReachability { NotReachable = 0, ReachableViaLocalAreaNetwork = 2 }

    public static class Application
    {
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

        /// <summary>EngineLoop.InternetReachability (default ReachableViaLocalAreaNetwork).</summary>
        public static NetworkReachability internetReachability => EngineLoop.InternetReachability;

        public static bool isPlaying => true;

        /// <summary>Sets EngineLoop.QuitRequested; the host ends the program.</summary>
        public static void Quit() => EngineLoop.QuitRequested = true;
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
    }
}
