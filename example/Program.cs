using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;

/// <summary>
/// The start: builds the boot scene and runs frames until the game quits or the frame count given
/// on the command line (default 600) runs out, printing the engine log as it grows. Frames are
/// paced at 60 a second, as the engine's are, so the game's worker threads get the time they would.
/// </summary>
static class Program
{
    static int Main(string[] args)
    {
        int frames = args.Length > 0 ? int.Parse(args[0]) : 600;
        TextWriter output = Console.Out;
        // The engine log is printed below, once, with its frame number.
        Console.SetOut(TextWriter.Null);

        // The user's Documents folder, where GamePath keeps saves and settings, as a desktop has one.
        Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Documents"));
        BootScenes.Start();
        int printed = 0;
        Stopwatch clock = Stopwatch.StartNew();
        while (Host.Frame < frames && !Host.QuitRequested)
        {
            Host.Step();
            for (; printed < Host.Log.Count; printed++)
            {
                output.WriteLine("[" + Host.Frame + "] " + Host.Log[printed]);
            }
            long ahead = Host.Frame * 1000L / 60 - clock.ElapsedMilliseconds;
            if (ahead > 0) Thread.Sleep((int)ahead);
        }
        output.WriteLine(Host.QuitRequested ? "Quit after " + Host.Frame + " frames." : "Stopped after " + Host.Frame + " frames.");
        return 0;
    }
}
