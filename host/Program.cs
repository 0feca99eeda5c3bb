// The host example: what BepInEx and the game do for the plug-in. Loads the plug-ins in
// BepInEx/plugins, boots the game stand-in's world, then hands each line read from standard input
// to the game's console, running frames in between. At end of input the plug-ins are destroyed.
using System.IO;
using BepInEx.Bootstrap;
using UnityEngine;

const float FrameTime = 0.02f;
var plugins = Chainloader.LoadPlugins(Path.Combine(System.AppContext.BaseDirectory, "BepInEx", "plugins", "Skyheim"));
StandInWorld.Boot();
EngineLoop.RunFrames(10, FrameTime);
string line;
while ((line = System.Console.ReadLine()) != null)
{
    global::Console.instance.RunCommand(line);
    EngineLoop.RunFrames(10, FrameTime);
}
plugins.ForEach(Object.Destroy);
