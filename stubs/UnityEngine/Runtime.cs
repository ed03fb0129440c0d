// Stand-in for Unity's runtime services: Time, Input, Screen, Application, Debug, PlayerPrefs (a plain
// key=value file), Resources and SceneManager, all driven by Host.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork
    }

    public enum KeyCode
    {
        None = 0,
        Escape = 27
    }

    public struct Touch
    {
        public Vector2 position;
    }

    public static class Time
    {
        public const float fixedDeltaTime = 0.02f;

        public static float time { get { return Host.time; } }
        public static float deltaTime { get { return Host.deltaTime; } }
        public static int frameCount { get { return Host.frameCount; } }
    }

    public static class Input
    {
        /// <summary>
        /// At most one touch, unlike Unity, which reports every finger.
        /// </summary>
        public static int touchCount { get { return Host.touching ? 1 : 0; } }

        public static Touch GetTouch(int index)
        {
            if (index >= touchCount)
                throw new ArgumentException("Index out of bounds.");
            return new Touch { position = Host.touchPosition };
        }

        public static bool GetKeyDown(KeyCode key)
        {
            // Only Escape, read from the host's back flag, can be down; any other key gives false,
            // unlike Unity.
            return key == KeyCode.Escape && Host.backPressed;
        }
    }

    public static class Screen
    {
        public static int width { get { return Host.ScreenWidth; } }
        public static int height { get { return Host.ScreenHeight; } }
    }

    public static class Application
    {
        public static int targetFrameRate = -1;

        public static RuntimePlatform platform { get { return Host.Platform; } }
        public static bool isPlaying { get { return true; } }
        public static NetworkReachability internetReachability { get { return Host.Reachability; } }

        public static void Quit()
        {
            Host.QuitRequested = true;
        }
    }

    public static class Debug
    {
        public static bool isDebugBuild { get { return true; } }

        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("Warning: " + message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("Error: " + message);
        }

        public static void LogException(Exception exception)
        {
            Console.WriteLine("Exception: " + exception);
        }

        /// <summary>
        /// Draws nothing, unlike Unity, which shows the line in the scene view.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f)
        {
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f)
        {
        }
    }

    public static class PlayerPrefs
    {
        internal static Dictionary<string, int> values;

        private static Dictionary<string, int> Values
        {
            get
            {
                if (values == null)
                {
                    values = new Dictionary<string, int>();
                    if (File.Exists(Host.PrefsPath))
                    {
                        foreach (var parts in File.ReadAllLines(Host.PrefsPath).Select(l => l.Split('=')).Where(p => p.Length == 2))
                            values[parts[0]] = int.Parse(parts[1]);
                    }
                }
                return values;
            }
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            int value;
            return Values.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Values[key] = value;
            // Writes the file on every change, unlike Unity, which saves on PlayerPrefs.Save or on
            // quit.
            File.WriteAllLines(Host.PrefsPath, Values.Select(p => p.Key + "=" + p.Value));
        }

        public static bool HasKey(string key)
        {
            return Values.ContainsKey(key);
        }
    }

    public static class Resources
    {
        public static Object Load(string path)
        {
            Object asset;
            return Host.resources.TryGetValue(path, out asset) ? asset : null;
        }
    }

    public class AsyncOperation
    {
        public event Action<AsyncOperation> completed;

        internal void Complete()
        {
            completed?.Invoke(this);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public static class SceneManager
    {
        /// <summary>
        /// The mode is ignored here, while Unity honours Single and Additive.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode)
        {
            return Host.Load(sceneBuildIndex);
        }

        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex)
        {
            return Host.Unload(sceneBuildIndex);
        }
    }
}
