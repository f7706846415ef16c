// Stand-in for UnityEngine's Application: the running player.
using System;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public static class Application
    {
        public static bool isPlaying => true;

        /// <summary>The running program's version.</summary>
        public static string version => (Assembly.GetEntryAssembly() ?? typeof(Application).Assembly).GetName().Version.ToString();

        /// <summary>GAME_PERSISTENT_DATA_PATH if set, else a folder under the temp folder.</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH");
                return string.IsNullOrEmpty(path) ? Path.Combine(Path.GetTempPath(), "game-persistent-data") : path;
            }
        }

        /// <summary>Raised by Quit: the host stops as the player would close the program.</summary>
        public static event Action quitting;

        public static void Quit()
        {
            quitting?.Invoke();
        }
    }
}
