// Stand-in for Facepunch.Steamworks: no Steam client runs here, so it answers as an absent service (Client.Instance stays null).
using System;

namespace Facepunch.Steamworks
{
    public static class Config
    {
        public static string platform { get; private set; }

        public static void ForUnity(string platform) => Config.platform = platform;
    }

    public class Client : IDisposable
    {
        public static Client Instance { get; private set; }

        public bool IsValid { get; private set; }

        // Starting fails without a running Steam client: the client is not valid and not registered.
        public Client(uint appId) { IsValid = false; }

        public void Update() { }

        public void Dispose()
        {
            IsValid = false;
            if (Instance == this) Instance = null;
        }
    }

    public class ServerList
    {
        public class Request { }
    }

    public class Leaderboard { }
}
