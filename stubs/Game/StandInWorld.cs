// Stand-in only: boots the game's world as its scenes do (start screen, then the main scene) and shuts it down.
using System;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;
using ItemType = ItemDrop.ItemData.ItemType;

public static class StandInWorld
{
    public static void Boot(PlayerProfile profile = null)
    {
        var prefabs = VanillaPrefabs();
        var dbPrefab = GameObject.NewPrefab("_ObjectDB");
        var db = dbPrefab.AddComponent<ObjectDB>();
        db.m_items = prefabs.Where(x => x.GetComponent<ItemDrop>()).ToList();
        var wet = ScriptableObject.CreateInstance<SE_Wet>();
        wet.name = "Wet";
        wet.m_name = "$se_wet_name";
        wet.m_ttl = 60f;
        db.m_StatusEffects.Add(wet);

        Spawn<FejdStartup>("StartScreen", x =>
        {
            x.gameObject.AddComponent<ObjectDB>();
            x.m_objectDBPrefab = dbPrefab;
        }).SetupObjectDB();
        var scene = Spawn<ZNetScene>("_NetScene", x => x.m_prefabs.AddRange(prefabs));
        Object.Instantiate(dbPrefab);
        Spawn<EnvMan>("_EnvMan");
        var game = Spawn<Game>("_Game", x =>
        {
            x.m_playerPrefab = scene.GetPrefab("Player");
            x.m_playerProfile = profile ?? x.m_playerProfile;
        });
        Spawn<ZNet>("_ZNet");
        Spawn<ZDOMan>("_ZDOMan");
        game.SpawnPlayer(Vector3.zero);
        Spawn<Hud>("Hud");
        Spawn<InventoryGui>("InventoryGui");
        Spawn<Console>("Console");
        _ = Localization.instance;
    }

    public static void Shutdown()
    {
        EngineLoop.Reset();
        FejdStartup.instance = null;
        ZNetScene.instance = null;
        ObjectDB.instance = null;
        EnvMan.instance = null;
        Game.instance = null;
        ZNet.instance = null;
        ZDOMan.instance = null;
        Player.m_localPlayer = null;
        Hud.instance = null;
        InventoryGui.instance = null;
        Console.instance = null;
        Localization.s_instance = null;
    }

    // A scene object whose component is set up before it wakes.
    private static T Spawn<T>(string name, Action<T> setup = null) where T : Component
    {
        var go = new GameObject(name);
        go.SetActive(false);
        var component = go.AddComponent<T>();
        setup?.Invoke(component);
        go.SetActive(true);
        return component;
    }

    private static GameObject Prefab(string name, params Type[] components)
    {
        var go = GameObject.NewPrefab(name);
        Array.ForEach(components, x => go.AddComponent(x));
        return go;
    }

    private static GameObject Item(string name, ItemType type, int maxStack = 1, float armor = 0f)
    {
        var go = Prefab(name, typeof(ZNetView), typeof(ItemDrop));
        var shared = go.GetComponent<ItemDrop>().m_itemData.m_shared;
        shared.m_name = "$item_" + name.ToLower();
        shared.m_itemType = type;
        shared.m_maxStackSize = maxStack;
        shared.m_armor = armor;
        shared.m_armorPerLevel = armor > 0f ? 2f : 0f;
        shared.m_useDurability = armor > 0f;
        return go;
    }

    // The game's own content that the bundle names: tool, station, template piece, enemy, items, player; and a melee weapon.
    private static GameObject[] VanillaPrefabs()
    {
        var workbench = Prefab("piece_workbench", typeof(ZNetView), typeof(Piece), typeof(CraftingStation), typeof(WearNTear));
        workbench.GetComponent<CraftingStation>().m_name = "$piece_workbench";
        var chest = Prefab("piece_chest_wood", typeof(ZNetView), typeof(Piece), typeof(WearNTear), typeof(Container));
        chest.GetComponent<Piece>().m_name = "$piece_chest_wood";
        chest.GetComponent<Container>().m_name = "$piece_chest_wood";
        var table = Prefab("_HammerPieceTable", typeof(PieceTable)).GetComponent<PieceTable>();
        table.m_pieces.AddRange(new[] { workbench, chest });
        var hammer = Item("Hammer", ItemType.Tool);
        hammer.GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces = table;
        var club = Item("Club", ItemType.OneHandedWeapon);
        var clubShared = club.GetComponent<ItemDrop>().m_itemData.m_shared;
        clubShared.m_damages.m_damage = 12f;
        clubShared.m_skillType = Skills.SkillType.Clubs;

        var greydwarf = Prefab("Greydwarf", typeof(ZNetView), typeof(Humanoid), typeof(CharacterDrop), typeof(CapsuleCollider));
        greydwarf.layer = LayerMask.NameToLayer("character");
        greydwarf.GetComponent<Character>().m_name = "$enemy_greydwarf";

        var player = Prefab("Player", typeof(ZNetView), typeof(ZSyncAnimation), typeof(VisEquipment), typeof(Skills), typeof(Player), typeof(CapsuleCollider));
        player.layer = LayerMask.NameToLayer("character");
        player.GetComponent<Player>().m_faction = Character.Faction.Players;
        var visual = StandInParts.Child("Visual", player.transform, true).transform;
        StandInParts.Child("RightHand", visual, true);
        player.GetComponent<VisEquipment>().m_backShield = StandInParts.Child("BackShield_attach", visual, true).transform;
        player.GetComponent<Skills>().m_skills = Enum.GetValues(typeof(Skills.SkillType)).Cast<Skills.SkillType>()
            .Where(x => x != Skills.SkillType.None && x != Skills.SkillType.All)
            .Select(x => new Skills.SkillDef { m_skill = x, m_description = x.ToString() }).ToList();

        return new[]
        {
            hammer, club, workbench, chest, greydwarf, player,
            Item("Wood", ItemType.Material, 50), Item("Stone", ItemType.Material, 50), Item("Resin", ItemType.Material, 50),
            Item("Coins", ItemType.Material, 999), Item("ArmorBronzeChest", ItemType.Chest, 1, 8f), Item("HelmetBronze", ItemType.Helmet, 1, 4f),
        };
    }
}
