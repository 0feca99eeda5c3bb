// Stand-in for the game's items, inventories, item database, recipes, build pieces and containers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;

public interface Hoverable
{
    string GetHoverName();
}

public interface Interactable
{
    bool Interact(Humanoid user, bool hold, bool alt);
}

public class ItemDrop : MonoBehaviour
{
    [Serializable]
    public class ItemData
    {
        public enum ItemType { None, Material, Consumable, OneHandedWeapon, Bow, Helmet, Chest, Legs, TwoHandedWeapon, Tool }

        [Serializable]
        public class SharedData
        {
            public string m_name = "";
            public string m_description = "";
            public ItemType m_itemType = ItemType.Material;
            public Sprite[] m_icons = new Sprite[0];
            public int m_maxStackSize = 1;
            public int m_maxQuality = 1;
            public bool m_useDurability;
            public float m_maxDurability = 100f, m_durabilityPerLevel = 50f;
            public bool m_teleportable = true;
            public float m_armor, m_armorPerLevel;
            public float m_eitrRegenModifier;
            public HitData.DamageTypes m_damages;
            public Skills.SkillType m_skillType = Skills.SkillType.Swords;
            public Attack m_attack = new Attack();
            public StatusEffect m_attackStatusEffect;
            public PieceTable m_buildPieces;
        }

        public int m_stack = 1;
        public float m_durability = 100f;
        public int m_quality = 1;
        public int m_variant;
        public SharedData m_shared = new SharedData();
        public GameObject m_dropPrefab;
        public GameObject m_lastProjectile;
        public Vector2i m_gridPos;
        public bool m_equipped;
        public Dictionary<string, string> m_customData = new Dictionary<string, string>();

        public ItemData Clone()
        {
            var copy = (ItemData)MemberwiseClone();
            copy.m_customData = new Dictionary<string, string>(m_customData);
            return copy;
        }

        public bool IsWeapon() => m_shared.m_itemType == ItemType.OneHandedWeapon || m_shared.m_itemType == ItemType.TwoHandedWeapon
            || m_shared.m_itemType == ItemType.Bow || m_shared.m_itemType == ItemType.Tool;
        public Sprite GetIcon() => m_shared.m_icons.Length > 0 ? m_shared.m_icons[Mathf.Clamp(m_variant, 0, m_shared.m_icons.Length - 1)] : null;
        public float GetMaxDurability() => m_shared.m_maxDurability + Mathf.Max(0, m_quality - 1) * m_shared.m_durabilityPerLevel;
        public float GetDurabilityPercentage() => m_durability / GetMaxDurability();
        public float GetArmor() => GetArmor(m_quality, 0f);

        /// <summary>
        /// worldLevel is ignored in this stub, while the game adds armor for the world level.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public float GetArmor(int quality, float worldLevel) => m_shared.m_armor + Mathf.Max(0, quality - 1) * m_shared.m_armorPerLevel;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetTooltip(int stackOverride = -1)
        {
            var text = new StringBuilder(m_shared.m_description);
            if (m_shared.m_maxStackSize > 1)
            {
                text.Append($"\nStack: {(stackOverride >= 0 ? stackOverride : m_stack)}/{m_shared.m_maxStackSize}");
            }
            if (m_shared.m_maxQuality > 1)
            {
                text.Append($"\nQuality: {m_quality}");
            }
            if (m_shared.m_armor > 0f)
            {
                text.Append($"\nArmor: {GetArmor()}");
            }
            return Localization.instance.Localize(text.ToString());
        }
    }

    public ItemData m_itemData = new ItemData();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetHoverName() => Localization.instance.Localize(m_itemData.m_shared.m_name);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetHoverText()
    {
        string stack = m_itemData.m_stack > 1 ? $" x{m_itemData.m_stack}" : "";
        return Localization.instance.Localize(m_itemData.m_shared.m_name + stack + "\n[E] Pick up");
    }
}

public class Inventory
{
    public Action m_onChanged;
    private readonly string m_name;
    private readonly int m_width, m_height;
    private readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();

    public Inventory(string name, int width, int height)
    {
        m_name = name;
        m_width = width;
        m_height = height;
    }

    public int GetWidth() => m_width;
    public int GetHeight() => m_height;
    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;
    public ItemDrop.ItemData GetItemAt(int x, int y) => m_inventory.Find(i => i.m_gridPos.x == x && i.m_gridPos.y == y);
    public bool IsTeleportable() => m_inventory.All(i => i.m_shared.m_teleportable);
    public void Changed() => m_onChanged?.Invoke();

    public ItemDrop.ItemData GetItem(string name, int quality = -1, bool isPrefabName = false)
    {
        return m_inventory.Find(i => (isPrefabName ? i.m_dropPrefab && i.m_dropPrefab.name == name : i.m_shared.m_name == name)
            && (quality < 0 || i.m_quality == quality));
    }

    public ItemDrop.ItemData AddItem(GameObject prefab, int amount)
    {
        var item = prefab.GetComponent<ItemDrop>().m_itemData.Clone();
        item.m_dropPrefab = prefab;
        item.m_stack = amount;
        return AddItem(item) ? item : null;
    }

    // Fills stacks of the same item first, then the first free cell (row by row).
    public bool AddItem(ItemDrop.ItemData item)
    {
        foreach (var stack in m_inventory.Where(i => i.m_shared.m_name == item.m_shared.m_name && i.m_quality == item.m_quality))
        {
            int moved = Mathf.Max(0, Mathf.Min(item.m_stack, stack.m_shared.m_maxStackSize - stack.m_stack));
            stack.m_stack += moved;
            item.m_stack -= moved;
        }
        bool added = true;
        if (item.m_stack > 0)
        {
            item.m_gridPos = FindEmptySlot();
            added = item.m_gridPos.x >= 0;
            if (added)
            {
                m_inventory.Add(item);
            }
        }
        Changed();
        return added;
    }

    public void RemoveItem(string name, int amount)
    {
        foreach (var item in m_inventory.Where(i => i.m_shared.m_name == name).ToList())
        {
            int removed = Mathf.Min(item.m_stack, amount);
            item.m_stack -= removed;
            amount -= removed;
            if (item.m_stack == 0)
            {
                m_inventory.Remove(item);
            }
        }
        Changed();
    }

    // The whole stack goes to (x, y): onto the same item there, or swapped with what is there.
    public void MoveItemToThis(Inventory fromInventory, ItemDrop.ItemData item, int x, int y)
    {
        var other = GetItemAt(x, y);
        if (other == item)
        {
            return;
        }
        if (other != null && other.m_shared.m_name == item.m_shared.m_name && other.m_quality == item.m_quality && other.m_stack < other.m_shared.m_maxStackSize)
        {
            int moved = Mathf.Min(item.m_stack, other.m_shared.m_maxStackSize - other.m_stack);
            other.m_stack += moved;
            item.m_stack -= moved;
            if (item.m_stack == 0)
            {
                fromInventory.m_inventory.Remove(item);
            }
        }
        else
        {
            fromInventory.m_inventory.Remove(item);
            if (other != null)
            {
                m_inventory.Remove(other);
                other.m_gridPos = item.m_gridPos;
                fromInventory.m_inventory.Add(other);
            }
            item.m_gridPos = new Vector2i(x, y);
            m_inventory.Add(item);
        }
        Changed();
        if (fromInventory != this)
        {
            fromInventory.Changed();
        }
    }

    public Vector2i FindEmptySlot()
    {
        for (int y = 0; y < m_height; y++)
        {
            for (int x = 0; x < m_width; x++)
            {
                if (GetItemAt(x, y) == null)
                {
                    return new Vector2i(x, y);
                }
            }
        }
        return new Vector2i(-1, -1);
    }

    public void Save(ZPackage pkg)
    {
        pkg.Write(m_inventory.Count);
        foreach (var item in m_inventory)
        {
            pkg.Write(item.m_dropPrefab ? item.m_dropPrefab.name : "");
            pkg.Write(item.m_stack);
            pkg.Write(item.m_durability);
            pkg.Write(item.m_gridPos.x);
            pkg.Write(item.m_gridPos.y);
            pkg.Write(item.m_quality);
            pkg.Write(item.m_customData.Count);
            foreach (var pair in item.m_customData)
            {
                pkg.Write(pair.Key);
                pkg.Write(pair.Value);
            }
        }
    }

    // Items come back from their prefabs in the item database; unknown ones are dropped.
    public void Load(ZPackage pkg)
    {
        m_inventory.Clear();
        for (int i = pkg.ReadInt(); i > 0; i--)
        {
            var prefab = ObjectDB.instance.GetItemPrefab(pkg.ReadString());
            var item = prefab ? prefab.GetComponent<ItemDrop>().m_itemData.Clone() : new ItemDrop.ItemData();
            item.m_dropPrefab = prefab;
            item.m_stack = pkg.ReadInt();
            item.m_durability = pkg.ReadFloat();
            item.m_gridPos = new Vector2i(pkg.ReadInt(), pkg.ReadInt());
            item.m_quality = pkg.ReadInt();
            for (int n = pkg.ReadInt(); n > 0; n--)
            {
                item.m_customData[pkg.ReadString()] = pkg.ReadString();
            }
            if (prefab)
            {
                m_inventory.Add(item);
            }
        }
        Changed();
    }
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();
    public List<Recipe> m_recipes = new List<Recipe>();
    public List<StatusEffect> m_StatusEffects = new List<StatusEffect>();
    private readonly Dictionary<int, GameObject> m_itemByHash = new Dictionary<int, GameObject>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        instance = this;
        UpdateItemHashes();
    }

    public void UpdateItemHashes()
    {
        m_itemByHash.Clear();
        foreach (var item in m_items)
        {
            m_itemByHash[item.name.GetStableHashCode()] = item;
        }
    }

    public void CopyOtherDB(ObjectDB other)
    {
        m_items = new List<GameObject>(other.m_items);
        m_recipes = new List<Recipe>(other.m_recipes);
        m_StatusEffects = new List<StatusEffect>(other.m_StatusEffects);
        UpdateItemHashes();
    }

    public GameObject GetItemPrefab(string name) => GetItemPrefab(name.GetStableHashCode());
    public GameObject GetItemPrefab(int hash) => m_itemByHash.TryGetValue(hash, out var item) ? item : null;
    public StatusEffect GetStatusEffect(int nameHash) => m_StatusEffects.Find(x => x.NameHash() == nameHash);
}

public class Recipe : ScriptableObject
{
    public ItemDrop m_item;
    public int m_amount = 1;
    public bool m_enabled = true;
    public CraftingStation m_craftingStation;
    public CraftingStation m_repairStation;
    public int m_minStationLevel = 1;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];
}

public class Piece : MonoBehaviour
{
    [Serializable]
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public int m_amountPerLevel = 1;
        public bool m_recover = true;
    }

    public string m_name = "";
    public CraftingStation m_craftingStation;
    public Requirement[] m_resources = new Requirement[0];
    public EffectList m_placeEffect = new EffectList();
}

public class PieceTable : MonoBehaviour
{
    public List<GameObject> m_pieces = new List<GameObject>();
}

public class CraftingStation : MonoBehaviour
{
    public string m_name = "";

    /// <summary>
    /// Always 1 in this stub, whereas in the game a station's level rises with the extensions built
    /// near it.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public int GetLevel() => 1;
}

public class WearNTear : MonoBehaviour, IDestructible
{
    public float m_health = 100f;
    public EffectList m_hitEffect = new EffectList();
    public EffectList m_destroyedEffect = new EffectList();
    public EffectList m_switchEffect = new EffectList();

    /// <summary>
    /// In this stub health drops by the raw total at once, with no hit or destroyed effects,
    /// whereas the game sends the hit through an RPC and applies the piece's damage modifiers.
    /// </summary>
    public void Damage(HitData hit)
    {
        m_health -= hit.GetTotalDamage();
        if (m_health <= 0f)
        {
            ZNetScene.instance.Destroy(gameObject);
        }
    }
}

public class Container : MonoBehaviour, Hoverable, Interactable
{
    public string m_name = "Container";
    public int m_width = 3, m_height = 2;
    public ZNetView m_nview;
    public uint m_lastRevision;
    private Inventory m_inventory;
    private bool m_inUse;

    protected void Awake()
    {
        m_nview = GetComponentInParent<ZNetView>();
        m_inventory = new Inventory(m_name, m_width, m_height);
        m_inventory.m_onChanged += Save;
        if (m_nview)
        {
            m_nview.Register<long>("RequestOpen", RPC_RequestOpen);
            m_nview.Register<bool>("OpenRespons", RPC_OpenRespons);
        }
    }

    public Inventory GetInventory() => m_inventory;
    public bool IsInUse() => m_inUse;
    public void SetInUse(bool inUse) => m_inUse = inUse;
    public bool IsOwner() => m_nview.IsOwner();
    public string GetHoverName() => Localization.instance.Localize(m_name);

    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        if (hold)
        {
            return false;
        }
        m_nview.InvokeRPC("RequestOpen", Game.instance.GetPlayerProfile().GetPlayerID());
        return true;
    }

    // The contents go into the ZDO; each change raises the revision.
    public void Save()
    {
        var pkg = new ZPackage();
        m_inventory.Save(pkg);
        if (m_nview && m_nview.IsValid())
        {
            m_nview.GetZDO().Set("items", pkg.GetBase64());
        }
        m_lastRevision++;
    }

    private void RPC_RequestOpen(long uid, long playerID) => m_nview.InvokeRPC(uid, "OpenRespons", !m_inUse);

    private void RPC_OpenRespons(long uid, bool granted)
    {
        if (!Player.m_localPlayer)
        {
            return;
        }
        if (granted)
        {
            InventoryGui.instance.Show(this);
        }
        else
        {
            Player.m_localPlayer.Message(MessageHud.MessageType.Center, "$msg_inuse");
        }
    }
}
