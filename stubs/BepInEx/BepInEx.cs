// Stand-in for BepInEx: the plug-in base class and attribute, and the Chainloader, which loads
// each [BepInPlugin] class of the assemblies in a plug-in folder as a component of its own object.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = new Version(Version);
        }

        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static GameObject ManagerObject { get; private set; }
        public static List<BaseUnityPlugin> Plugins { get; } = new List<BaseUnityPlugin>();

        /// <summary>Loads every plug-in class of the assemblies in the folder, in file order.</summary>
        public static List<BaseUnityPlugin> LoadPlugins(string pluginFolder)
        {
            var loaded = new List<BaseUnityPlugin>();
            foreach (var path in Directory.GetFiles(pluginFolder, "*.dll").OrderBy(x => x))
            {
                var assembly = Assembly.LoadFrom(path);
                var types = assembly.GetTypes().Where(t => typeof(BaseUnityPlugin).IsAssignableFrom(t) && !t.IsAbstract);
                foreach (var type in types)
                {
                    var info = type.GetCustomAttribute<BepInPlugin>();
                    if (info == null)
                    {
                        continue;
                    }
                    Debug.Log($"Loading [{info.Name} {info.Version}]");
                    ManagerObject = ManagerObject ? ManagerObject : new GameObject("BepInEx_Manager");
                    loaded.Add((BaseUnityPlugin)ManagerObject.AddComponent(type));
                }
            }
            Plugins.AddRange(loaded);
            return loaded;
        }
    }
}
