using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base of every test: a clean stand-in host and a temporary home folder, so saves and settings
/// (under the user's Documents folder, as GamePath says) stay out of the real one.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected readonly string home;

    protected GameTest()
    {
        home = Path.Combine(Path.GetTempPath(), "gametest-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(home, "Documents"));
        Environment.SetEnvironmentVariable("HOME", home);
        Host.Reset();
    }

    public virtual void Dispose()
    {
        Host.Reset();
        try
        {
            Directory.Delete(home, true);
        }
        catch (IOException)
        {
        }
    }
}
