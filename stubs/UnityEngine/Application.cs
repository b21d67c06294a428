// Stand-in for Unity's Application, Screen and Caching (an Android device with a network), written from the game's calls.
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { WindowsEditor = 7, IPhonePlayer = 8, Android = 11 }
    public enum SystemLanguage { English = 10, Russian = 30 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        public static RuntimePlatform platform => RuntimePlatform.Android;
        public static bool isPlaying => true;
        /// <summary>The host may take the device offline.</summary>
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static SystemLanguage systemLanguage => SystemLanguage.English;
        public static string identifier => "com.example.game";
        public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "GameData");
        /// <summary>URLs the game asked to open, for the host.</summary>
        public static readonly List<string> OpenedURLs = new List<string>();
        /// <summary>Set when the game called Quit, for the host.</summary>
        public static bool QuitRequested;
        public static void OpenURL(string url) => OpenedURLs.Add(url);
        public static void Quit() => QuitRequested = true;
    }

    public static class Screen
    {
        public static int width => 1280;
        public static int height => 720;
    }

    public static class Caching
    {
        public static bool ready => true;
        public static int expirationDelay { get; set; }
        public static bool CleanCache() => true;
    }
}
