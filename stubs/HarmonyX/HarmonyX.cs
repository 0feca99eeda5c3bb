// Stand-in for HarmonyX, BepInEx's fork of Harmony: the two calls of its API that the plug-in
// makes, given over to Lib.Harmony.
using System;

namespace HarmonyLib
{
    public static class HarmonyXExtensions
    {
        extension(Harmony)
        {
            public static Harmony CreateAndPatchAll(Type type, string harmonyInstanceId = null)
            {
                var harmony = new Harmony(harmonyInstanceId ?? $"harmony-auto-{Guid.NewGuid()}");
                harmony.PatchAll(type);
                return harmony;
            }
        }

        public static void PatchAll(this Harmony harmony, Type type)
        {
            harmony.CreateClassProcessor(type).Patch();
        }
    }
}
