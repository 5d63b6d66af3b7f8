// Stand-in for the Unity engine: input, application, screen and console, fed by the stand-in's
// driver (Engine) or by the host.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine {
    public enum KeyCode { UpArrow, DownArrow, LeftArrow, RightArrow, Space, R }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public enum RuntimePlatform { Android, WindowsEditor, LinuxPlayer }

    public struct Touch {
        public Vector2 position;
        public TouchPhase phase;
    }

    public static class Input {
        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        internal static bool mouseDown, mouseUp;

        public static Vector3 mousePosition { get; internal set; }
        public static Touch[] touches { get; internal set; } = new Touch[0];
        public static Vector3 acceleration { get; set; }

        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
        /// <summary>
        /// Only button 0 is ever reported in this stub, unlike Unity, which also reports the right
        /// and middle buttons.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && mouseDown;
        public static bool GetMouseButtonUp(int button) => button == 0 && mouseUp;
        public static Touch GetTouch(int index) => touches[index];
    }

    public static class Application {
        static string dataPath;

        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;

        public static string persistentDataPath {
            get {
                string path = dataPath ?? Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "robot-lab");
                Directory.CreateDirectory(path);
                return path;
            }
            set => dataPath = value;
        }

        public static void OpenURL(string url) => Console.WriteLine("OpenURL " + url);
    }

    public static class Screen {
        public static int width { get; set; } = 800;
        public static int height { get; set; } = 1280;
    }

    public static class Debug {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }
}
