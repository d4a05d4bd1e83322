// Stand-in for the engine's Application (UnityEngine): paths beside the running program, quit and URL requests recorded for Host.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { WindowsPlayer, OSXPlayer, LinuxPlayer, WindowsEditor, OSXEditor, LinuxEditor }

    public static class Application
    {
        public static string dataPath => Path.Combine(AppContext.BaseDirectory, "Assets");
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");
        public static string persistentDataPath =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "unity3d", "Game");
        public static bool isPlaying => true;
        public static bool isFocused => true;
        public static bool isEditor => false;
        public static RuntimePlatform platform =>
            OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer :
            OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
        public static int targetFrameRate = -1;
        public static string lastOpenedURL;
        public static string lastScreenshot;

        /// <summary>
        /// Quit, OpenURL and CaptureScreenshot only record the request, so nothing closes, no
        /// browser opens and no file is written.
        /// </summary>
        public static void Quit() => Host.QuitRequested = true;
        public static void OpenURL(string url) => lastOpenedURL = url;
        public static void CaptureScreenshot(string filename) => lastScreenshot = filename;
    }
}
