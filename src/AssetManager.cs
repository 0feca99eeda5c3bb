/*
 * Loads an asset bundle embedded as a manifest resource in the executing assembly, caches every
 * object in it in static fields, and pushes those objects into the game through Harmony postfixes.
 * Create applies the patches in this class and loads the bundle. The postfixes then read the
 * cached array, so Create must run before ObjectDB or ZNetScene wakes, or the lookups loop over
 * null. ObjectDB.Awake gets items, recipes and status effects; ZNetScene.Awake gets networked
 * prefabs by hashed name and build pieces attached to their tools. Two UnityAction hooks let other
 * code run at those points.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Events;

public class AssetManager
{
    /// <summary>
    /// The bundle and all objects loaded from it, shared by every lookup below; both stay null
    /// until LoadAssetsFromBundle runs.
    /// </summary>
    public static AssetBundle AssetBundle;
    public static Object[] AssetBundleObjects;

    public static void Create(Harmony harmony, string assetBundle)
    {
        harmony.PatchAll(typeof(AssetManager));
        LoadAssetsFromBundle(assetBundle);
    }

    public static void LoadAssetsFromBundle(string bundleName)
    {
        AssetBundle = GetAssetBundleFromResources(bundleName);
        AssetBundleObjects = AssetBundle.LoadAllAssets();
    }

    public static AssetBundle GetAssetBundleFromResources(string fileName)
    {
        Assembly execAssembly = Assembly.GetExecutingAssembly();
        // Single throws when no resource name ends with fileName or when more than one does, so
        // the suffix must match exactly one embedded resource.
        string resourceName = execAssembly.GetManifestResourceNames().Single(str => str.EndsWith(fileName));

        // The stream is disposed when this block exits, after LoadFromStream has returned.
        using (System.IO.Stream stream = execAssembly.GetManifestResourceStream(resourceName))
        {
            return AssetBundle.LoadFromStream(stream);
        }
    }

    /// <summary>
    /// Lazy: filtering happens as the caller enumerates. Yields T from each bundle GameObject that
    /// has one, skipping assets that are not GameObjects.
    /// </summary>
    public static IEnumerable<T> GetGameObjects<T>() where T : Component
    {
        foreach (Object o in AssetBundleObjects)
        {
            GameObject obj = o as GameObject;
            if (obj == null)
                continue;

            T component = obj.GetComponent<T>();
            if (component == null)
                continue;

            yield return component;
        }
    }

    /// <summary>
    /// Returns the first GameObject named exactly id that carries T; a same-named object without T
    /// is skipped and the search goes on, and null comes back when nothing matches.
    /// </summary>
    public static T GetGameObject<T>(string id) where T : Component
    {
        foreach (Object o in AssetBundleObjects)
        {
            GameObject obj = o as GameObject;
            if (obj == null)
                continue;

            if (obj.name != id)
                continue;

            T component = obj.GetComponent<T>();
            if (component == null)
                continue;

            return component;
        }

        return null;
    }

    public static GameObject GetGameObject(string id)
    {
        foreach (Object o in AssetBundleObjects)
        {
            GameObject obj = o as GameObject;
            if (obj == null)
                continue;

            if (obj.name != id)
                continue;

            return obj;
        }

        return null;
    }

    /// <summary>
    /// Unlike GetGameObjects, this tests the asset itself against T, so it finds ScriptableObjects
    /// such as recipes and status effects rather than components.
    /// </summary>
    public static IEnumerable<T> GetAssets<T>()
    {
        foreach (Object o in AssetBundleObjects)
        {
            if (!(o is T asset))
                continue;

            yield return asset;
        }
    }

    /// <summary>
    /// Asks the bundle directly by asset name instead of scanning the cached array.
    /// </summary>
    public static T GetAsset<T>(string name) where T : Object
    {
        return AssetBundle.LoadAsset<T>(name);
    }

    public static void LoadItems(ObjectDB db)
    {
        IEnumerable<ItemDrop> itemDrops = AssetManager.GetGameObjects<ItemDrop>();
        // UpdateItemHashes is called after the append so it sees the new entries.
        db.m_items.AddRange(itemDrops.Select(x => x.gameObject));
        db.UpdateItemHashes();
    }

    public static void RegisterRecipes(ObjectDB db)
    {
        // Recipes come in two forms: SkyheimRecipe assets hold prefab names and are turned into
        // fresh Recipe objects by Convert, while ready-made Recipe assets are added as they are.
        db.m_recipes.AddRange(AssetManager.GetAssets<SkyheimRecipe>().Select(x => x.Convert()));
        db.m_recipes.AddRange(AssetManager.GetAssets<Recipe>());
    }

    public static void RegisterStatusEffects(ObjectDB db)
    {
        db.m_StatusEffects.AddRange(AssetManager.GetAssets<StatusEffect>());
    }

    public static void RegisterPieces()
    {
        // Pieces whose tool name does not resolve to an ItemDrop are skipped.
        IEnumerable<SkyheimPieceData> pieces = AssetManager.GetGameObjects<SkyheimPieceData>();
        foreach (SkyheimPieceData pieceData in pieces)
        {
            ItemDrop toolItem = pieceData.Tool;
            if (toolItem == null)
                continue;
            
            List<GameObject> registeredPieces = toolItem.m_itemData.m_shared.m_buildPieces.m_pieces;
            // The check makes repeated calls idempotent: a piece already in its tool's list is
            // neither converted again nor added twice.
            if (registeredPieces.Contains(pieceData.gameObject)) // skip if registered already.
                continue;
            
            // Convert runs before the add so the piece's station and resources are already
            // resolved from prefab names.
            pieceData.Convert();
            registeredPieces.Add(pieceData.gameObject);
        }
    }

    /// <summary>
    /// Invoked with the ObjectDB before the bundle's own items, recipes and status effects are
    /// added.
    /// </summary>
    public static UnityAction<ObjectDB> OnObjectDBAwake;

    [HarmonyPatch(typeof(ObjectDB), "Awake")]
    [HarmonyPostfix]
    public static void ObjectDB_Awake_Postfix(ObjectDB __instance)
    {
        // Recipe conversion resolves names through ZNetScene.instance, so without a scene nothing
        // is registered at all.
        if (ZNetScene.instance == null)
            return;
        
        OnObjectDBAwake?.Invoke(__instance);
        AssetManager.LoadItems(__instance);
        AssetManager.RegisterRecipes(__instance);
        AssetManager.RegisterStatusEffects(__instance);
    }
    
    [HarmonyPatch(typeof(FejdStartup), "SetupObjectDB")]
    [HarmonyPostfix]
    public static void FejdStartup_SetupObjectDB_Postfix(FejdStartup __instance)
    {
        // Only items are added on this path; recipes and status effects are not.
        AssetManager.LoadItems(__instance.GetComponent<ObjectDB>());
    }

    public static UnityAction<ZNetScene> OnSceneAwake;
    
    [HarmonyPatch(typeof(ZNetScene), "Awake")]
    [HarmonyPostfix]
    public static void ZNetScene_Awake_Postfix(ZNetScene __instance)
    {
        IEnumerable<ZNetView> prefabs = AssetManager.GetGameObjects<ZNetView>();
        foreach (ZNetView prefab in prefabs)
        {
            // Each networked bundle prefab is keyed by the stable hash of its name.
            __instance.m_namedPrefabs.Add(prefab.name.GetStableHashCode(), prefab.gameObject);
        }

        // OnSceneAwake fires only after the bundle prefabs and pieces are in place.
        AssetManager.RegisterPieces();
        OnSceneAwake?.Invoke(__instance);
    }
}
