using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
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
        ResetGameStatics();
    }

    static List<KeyValuePair<FieldInfo, object>> pristine;

    /// <summary>
    /// Puts every static field of the game back as it was before the first test ran (collections
    /// that were empty come back as new empty ones), as a fresh start of the program would.
    /// </summary>
    static void ResetGameStatics()
    {
        if (pristine == null)
        {
            pristine = new List<KeyValuePair<FieldInfo, object>>();
            foreach (Type type in typeof(GamePath).Assembly.GetTypes())
            {
                if (type.IsGenericTypeDefinition)
                {
                    continue;
                }
                foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!field.IsLiteral && !field.IsInitOnly)
                    {
                        pristine.Add(new KeyValuePair<FieldInfo, object>(field, field.GetValue(null)));
                    }
                }
            }
        }
        foreach (KeyValuePair<FieldInfo, object> entry in pristine)
        {
            object value = entry.Value;
            if (value is ICollection collection && collection.Count == 0 && !(value is Array))
            {
                value = Activator.CreateInstance(value.GetType());
            }
            entry.Key.SetValue(null, value);
        }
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
