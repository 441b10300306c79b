using System;
using System.IO;
using Xunit;

// Larder's statics, the framework and Harmony's patches are process-wide: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A fresh config folder and world for each test, started as the loader starts Larder.</summary>
public abstract class SandboxTest : IDisposable
{
    protected readonly string Folder = Path.Combine(Path.GetTempPath(), "larder-test-" + Guid.NewGuid().ToString("N"));
    Sandbox sandbox;
    protected Sandbox World => sandbox ??= Sandbox.Start(Folder);

    protected Sandbox Start(params string[] loadedPlugins) => sandbox = Sandbox.Start(Folder, loadedPlugins);

    /// <summary>Sets a Larder setting as a player would, then lets a frame pass so the patches follow.</summary>
    protected void Set<T>(string section, string key, T value)
    {
        Assert.True(World.Larder.Config.TryGetEntry(section, key, out BepInEx.Configuration.ConfigEntry<T> entry), section + "/" + key);
        entry.Value = value;
        World.Frames(1);
    }

    public virtual void Dispose()
    {
        sandbox?.Dispose();
        if (Directory.Exists(Folder)) Directory.Delete(Folder, true);
    }
}
