using System;
using System.Collections.Generic;
using System.IO;
using BepInEx;
using BepInEx.Bootstrap;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Loads the built plug-in through the Chainloader as the host example does, then boots the game
/// stand-in's world. Disposing destroys the plug-in and the world.
/// </summary>
public sealed class PluginHost : IDisposable
{
    public const float FrameTime = 0.02f;
    public readonly List<BaseUnityPlugin> Plugins;

    public PluginHost(bool boot = true)
    {
        Plugins = Chainloader.LoadPlugins(Path.Combine(AppContext.BaseDirectory, "BepInEx", "plugins", "Skyheim"));
        if (boot)
        {
            StandInWorld.Boot();
        }
    }

    public static void RunFrames(int count) => EngineLoop.RunFrames(count, FrameTime);

    public void DestroyPlugins() => Plugins.ForEach(UnityEngine.Object.DestroyImmediate);

    public void Dispose()
    {
        DestroyPlugins();
        StandInWorld.Shutdown();
    }
}
