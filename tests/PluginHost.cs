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

    // The bundle's weapon at a quality, put in the hand of the player (or of a creature).
    public static ItemDrop.ItemData Equip(string name, int quality = 1, Humanoid who = null)
    {
        who ??= Player.m_localPlayer;
        var item = who.GetInventory().AddItem(ObjectDB.instance.GetItemPrefab(name), 1);
        item.m_quality = quality;
        who.EquipItem(item);
        return item;
    }

    // A creature from the world's enemy prefab, as the game spawns one.
    public static Humanoid Spawn(float x, float z, Character.Faction faction = Character.Faction.ForestMonsters)
    {
        var creature = UnityEngine.Object.Instantiate(ZNetScene.instance.GetPrefab("Greydwarf"), new Vector3(x, 0, z), Quaternion.identity).GetComponent<Humanoid>();
        creature.m_faction = faction;
        return creature;
    }

    public void DestroyPlugins() => Plugins.ForEach(UnityEngine.Object.DestroyImmediate);

    public void Dispose()
    {
        DestroyPlugins();
        StandInWorld.Shutdown();
    }
}
