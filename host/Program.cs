// The host program: builds and wakes the game scene, then reads typed commands on standard input
// (tap <Component>.<Method> [int], wait <seconds>, pause, resume, quit) and prints after each what
// changed on screen. Settings: GAME_DATA_PATH, GAME_SERVER_URL, GAME_RESOURCES_PATH.
using System;
using System.Globalization;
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
                            if (!scene.Tap(parts[1], arg)) Console.WriteLine("(nothing to call)");
                            EngineLoop.Frame();
                            break;
                        case "wait":
                            float secs = parts.Length > 1 ? float.Parse(parts[1], CultureInfo.InvariantCulture) : 1f;
                            if (paused) EngineLoop.PassBackgroundTime(secs);   // in the background: no frames
                            else SceneBuilder.Wait(secs);
                            break;
                        case "pause": EngineLoop.ApplicationPause(true); paused = true; break;
                        case "resume": paused = false; EngineLoop.ApplicationPause(false); EngineLoop.Frame(); break;
                        case "quit": EngineLoop.QuitRequested = true; break;
                        default: Console.WriteLine("commands: tap <Component>.<Method> [int] | wait <seconds> | pause | resume | quit"); continue;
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
