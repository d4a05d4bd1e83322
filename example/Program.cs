using System;
using UnityEngine;

/// <summary>
/// The start: does the host's part and runs the stand-in's frame loop for the given number of
/// frames, printing the engine log.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        int frames = args.Length > 0 ? int.Parse(args[0]) : 600;
        int printed = 0;
        for (int i = 0; i < frames && !Host.QuitRequested; i++)
        {
            Host.Step();
            for (; printed < Host.Log.Count; printed++)
            {
                Console.WriteLine(Host.Log[printed]);
            }
        }
    }
}
