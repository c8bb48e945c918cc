using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// Starts each test on a fresh world: no objects, time at 0, no input, the game's static state
/// at its defaults. Keeps what the game logs.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected readonly List<string> Log = new List<string>();
    protected readonly List<string> Errors = new List<string>();

    protected GameTest()
    {
        Engine.Reset();
        foreach (PropertyInfo p in typeof(GaymeVariables).GetProperties(BindingFlags.Static | BindingFlags.Public))
            p.SetValue(null, p.PropertyType.IsValueType ? Activator.CreateInstance(p.PropertyType) : null);
        GaymeVariables.BackToMainMenuButtonActivated = false;
        UnityEngine.Random.seed = 1;
        Application.logMessageReceived += OnLog;
    }

    void OnLog(string message, string stackTrace, LogType type)
    {
        Log.Add(message);
        if (type == LogType.Error || type == LogType.Exception) Errors.Add(message);
    }

    public void Dispose() { Application.logMessageReceived -= OnLog; }

    /// <summary>Holds the left mouse button down for a frame, then lets it go.</summary>
    public static void Click()
    {
        Input.SetMouseButton(0, true);
        Engine.Step();
        Input.SetMouseButton(0, false);
        Engine.Step();
    }

    protected static void Near(Vector3 expected, Vector3 actual, float eps = 1e-4f)
    {
        Assert.True((expected - actual).magnitude < eps, "expected " + expected + " but was " + actual);
    }
    protected static void Near(float e, float a) { Assert.InRange(a, e - 1e-3f, e + 1e-3f); }
    protected static void Near(Color e, Color a) { Near(e.r, a.r); Near(e.g, a.g); Near(e.b, a.b); }

    /// <summary>Holds the key down for a frame, then lets it go.</summary>
    protected static void Press(KeyCode key)
    {
        Input.SetKey(key, true);
        Engine.Step();
        Input.SetKey(key, false);
        Engine.Step();
    }
}
