// The host program: builds and wakes the game scene, then reads typed commands on standard input
// (tap <Component>.<Method> [int], wait <seconds>, push <key> [text], scene <name>, pause, resume,
// quit) and prints after each what changed on screen. Settings: GAME_DATA_PATH, GAME_SERVER_URL,
// GAME_RESOURCES_PATH.
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using UnityEngine;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.InvariantCulture;
            CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = CultureInfo.InvariantCulture;

            var scene = new SceneBuilder();
            scene.PrepareData();
            scene.Build();
            scene.Wake();
            var watch = new ScreenWatch(scene);   // after the Awakes, which hide what starts hidden
            SceneBuilder.Wait(1f);
            Print(watch);

            string line;
            bool paused = false;
            while (!EngineLoop.QuitRequested && (line = Console.ReadLine()) != null)
            {
                var parts = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0 || parts[0].StartsWith("#")) continue;
                Console.WriteLine("> " + string.Join(" ", parts));
                try
                {
                    switch (parts[0])
                    {
                        case "tap":
                            if (parts.Length < 2) { Console.WriteLine("usage: tap <Component>.<Method> [int]"); continue; }
                            int? arg = parts.Length > 2 ? int.Parse(parts[2], CultureInfo.InvariantCulture) : (int?)null;
                            if (scene.Tap(parts[1], arg) is string why) { Console.WriteLine("(" + why + ")"); continue; }
                            EngineLoop.Frame();
                            break;
                        case "wait":
                            float secs = parts.Length > 1 ? float.Parse(parts[1], CultureInfo.InvariantCulture) : 1f;
                            if (paused) EngineLoop.PassBackgroundTime(secs);   // in the background: no frames
                            else SceneBuilder.Wait(secs);
                            break;
                        case "push":   // a message of the push service, as its handler hands it on
                            if (parts.Length < 2) { Console.WriteLine("usage: push <key> [text]"); continue; }
                            DataMgr.CheckMessageDataS(parts[1], string.Join(" ", parts.Skip(2)));
                            EngineLoop.Frame();
                            break;
                        case "scene":
                            if (parts.Length < 2) { Console.WriteLine("usage: scene <name>"); continue; }
                            scene.LoadScene(parts[1]);
                            EngineLoop.Frame();
                            break;
                        case "pause": EngineLoop.ApplicationPause(true); paused = true; break;
                        case "resume": paused = false; EngineLoop.ApplicationPause(false); EngineLoop.Frame(); break;
                        case "quit": if (!paused) EngineLoop.ApplicationPause(true); EngineLoop.QuitRequested = true; break;   // to the background first, as a phone closes an app
                        default: Console.WriteLine("commands: tap <Component>.<Method> [int] | wait <seconds> | push <key> [text] | scene <name> | pause | resume | quit"); continue;
                    }
                }
                catch (Exception e) when (e is FormatException || e is OverflowException || (e is ArgumentException && e.TargetSite?.DeclaringType == typeof(SceneBuilder)))
                {
                    Console.WriteLine("error: " + e.Message);
                    continue;
                }
                catch (Exception e)
                {
                    Debug.LogException(e);   // as Unity logs an exception thrown by a button handler
                }
                Print(watch);
            }
            EngineLoop.ApplicationQuit();
            return 0;
        }

        static void Print(ScreenWatch watch)
        {
            foreach (var l in watch.Diff()) Console.WriteLine(l);
            Console.Out.Flush();
        }
    }
}
