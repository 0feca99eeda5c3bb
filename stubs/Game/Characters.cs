// Stand-in for the game's characters: Character, Humanoid, the local Player, factions, drops and animation sync.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Character : MonoBehaviour, IDestructible
{
    public enum Faction { Players, AnimalsVeg, ForestMonsters, Undead }

    public string m_name = "";
    public Faction m_faction = Faction.ForestMonsters;
    public float m_health = 100f;
    public float m_speed = 4f;
    public ZNetView m_nview;
    public SEMan m_seman;
    public ZSyncAnimation m_zanim;
    protected GameObject m_visual;
    protected Vector3 m_lookDir = Vector3.forward;
    private float m_hp;

    protected virtual void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_zanim = GetComponent<ZSyncAnimation>();
        m_seman = new SEMan(this);
        var visual = transform.Find("Visual");
        m_visual = visual ? visual.gameObject : gameObject;
        m_hp = m_health;
        if (m_nview)
        {
            m_nview.Register<HitData>("RPC_Damage", RPC_Damage);
        }
    }

    protected virtual void Update() => m_seman.Update(Time.deltaTime);

    public virtual bool IsPlayer() => false;
    public virtual bool InGodMode() => false;
    public virtual void RaiseSkill(Skills.SkillType skill, float value = 1f) { }
    public SEMan GetSEMan() => m_seman;
    public GameObject GetVisual() => m_visual;
    public ZDOID GetZDOID() => m_nview && m_nview.IsValid() ? m_nview.GetZDO().m_uid : ZDOID.None;
    public float GetRadius() => TryGetComponent(out CapsuleCollider capsule) ? capsule.radius : 0.5f;
    public Vector3 GetCenterPoint() => TryGetComponent(out Collider collider) ? collider.bounds.center : transform.position + Vector3.up;
    public Vector3 GetAimDir(Vector3 fromPoint) => m_lookDir;
    public Quaternion GetLookYaw() => Quaternion.LookRotation(new Vector3(m_lookDir.x, 0f, m_lookDir.z));
    public float GetHealth() => m_hp;
    public void SetHealth(float health) => m_hp = Mathf.Clamp(health, 0f, m_health);
    public void Heal(float hp, bool showText = true) => SetHealth(m_hp + hp);

    public float GetSpeed()
    {
        float speed = m_speed;
        m_seman.ModifySpeed(m_speed, ref speed, this, transform.forward);
        return speed;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Damage(HitData hit)
    {
        if (m_nview && m_nview.IsValid())
        {
            m_nview.InvokeRPC("RPC_Damage", hit);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPC_Damage(long sender, HitData hit)
    {
        SetHealth(m_hp - hit.GetTotalDamage());
        if (hit.m_statusEffectHash != 0)
        {
            m_seman.AddStatusEffect(hit.m_statusEffectHash, true, hit.m_itemLevel);
        }
    }
}

public class Humanoid : Character
{
    public Attack m_currentAttack;
    public ItemDrop.ItemData m_rightItem, m_chestItem, m_legItem, m_helmetItem;
    protected Inventory m_inventory;
    private ItemDrop.ItemData m_unarmedWeapon;

    protected override void Awake()
    {
        base.Awake();
        m_inventory = new Inventory("Inventory", 8, 4);
    }

    protected override void Update()
    {
        base.Update();
        if (InAttack())
        {
            m_currentAttack.Update(Time.deltaTime);
        }
    }

    public Inventory GetInventory() => m_inventory;
    public bool InAttack() => m_currentAttack != null && !m_currentAttack.IsDone();
    public ItemDrop.ItemData GetCurrentWeapon() => m_rightItem ?? (m_unarmedWeapon ??= new ItemDrop.ItemData());

    // The weapon's attack is copied and started; a started attack is the current one.
    public bool StartAttack()
    {
        var weapon = GetCurrentWeapon();
        if (InAttack())
        {
            return false;
        }
        var attack = weapon.m_shared.m_attack.Clone();
        if (!attack.Start(this, m_zanim, weapon))
        {
            return false;
        }
        m_currentAttack = attack;
        return true;
    }

    public bool EquipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        var type = item.m_shared.m_itemType;
        bool chest = type == ItemDrop.ItemData.ItemType.Chest, legs = type == ItemDrop.ItemData.ItemType.Legs, helmet = type == ItemDrop.ItemData.ItemType.Helmet;
        if (!chest && !legs && !helmet && !item.IsWeapon())
        {
            return false;
        }
        UnequipItem(chest ? m_chestItem : legs ? m_legItem : helmet ? m_helmetItem : m_rightItem);
        if (chest) m_chestItem = item;
        else if (legs) m_legItem = item;
        else if (helmet) m_helmetItem = item;
        else m_rightItem = item;
        item.m_equipped = true;
        return true;
    }

    public void UnequipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        if (item == null)
        {
            return;
        }
        if (m_rightItem == item) m_rightItem = null;
        if (m_chestItem == item) m_chestItem = null;
        if (m_legItem == item) m_legItem = null;
        if (m_helmetItem == item) m_helmetItem = null;
        item.m_equipped = false;
    }

    protected IEnumerable<ItemDrop.ItemData> WornArmor() => new[] { m_chestItem, m_legItem, m_helmetItem }.Where(x => x != null);
}

public class Player : Humanoid
{
    public static Player m_localPlayer;
    public float m_maxStamina = 100f;
    public float m_baseEitr;
    public float m_eitr;
    public float m_teleportCooldown, m_teleportTimer;
    public Dictionary<string, string> m_knownTexts = new Dictionary<string, string>();
    // Stand-in only: the last message shown to this player.
    public string m_lastMessage;
    public MessageHud.MessageType m_lastMessageType;
    private float m_stamina, m_maxEitr;
    private bool m_godMode;
    private Skills m_skills;

    protected override void Awake()
    {
        base.Awake();
        m_skills = GetComponent<Skills>();
        m_stamina = m_maxStamina;
    }

    protected override void Update()
    {
        base.Update();
        if (EnvMan.instance && EnvMan.instance.IsWet())
        {
            m_seman.AddStatusEffect("Wet".GetStableHashCode(), true);
        }
        SetMaxEitr(m_baseEitr, false);
    }

    public override bool IsPlayer() => true;
    public override bool InGodMode() => m_godMode;
    public void SetGodMode(bool godMode) => m_godMode = godMode;
    public override void RaiseSkill(Skills.SkillType skill, float value = 1f) => m_skills.RaiseSkill(skill, value);
    public Skills GetSkills() => m_skills;
    /// <summary>
    /// Always 0 in this stub, whereas the game returns the model chosen for the player.
    /// </summary>
    public int GetPlayerModel() => 0;
    public float GetStamina() => m_stamina;
    public void UseStamina(float v) => m_stamina = Mathf.Max(0f, m_stamina - v);
    public void AddStamina(float v) => m_stamina = Mathf.Min(GetMaxStamina(), m_stamina + v);
    public float GetMaxEitr() => m_maxEitr;
    public bool IsTeleportable() => m_inventory.IsTeleportable();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetMaxStamina() => m_maxStamina;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetBodyArmor() => WornArmor().Sum(x => x.GetArmor());

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetMaxEitr(float eitr, bool flashBar) => m_maxEitr = eitr;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetEquipmentEitrRegenModifier() => WornArmor().Sum(x => x.m_shared.m_eitrRegenModifier);

    /// <summary>
    /// This stub moves the player at once and always returns true, whereas in the game a teleport
    /// is a timed sequence that waits for the destination area to load.
    /// </summary>
    public bool TeleportTo(Vector3 pos, Quaternion rot, bool distantTeleport)
    {
        transform.position = pos;
        transform.rotation = rot;
        return true;
    }

    /// <summary>
    /// Nothing reaches the screen in this stub, unlike the game, where the text goes to the message
    /// HUD; the amount and icon are ignored here.
    /// </summary>
    public void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null)
    {
        m_lastMessageType = type;
        m_lastMessage = msg;
    }

    /// <summary>
    /// The layout written here (text pairs, then inventory, then skills) is this stub's own and is
    /// not the game's player data format; Load reads it back in the same order.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Save(ZPackage pkg)
    {
        pkg.Write(m_knownTexts.Count);
        foreach (var pair in m_knownTexts)
        {
            pkg.Write(pair.Key);
            pkg.Write(pair.Value);
        }
        m_inventory.Save(pkg);
        m_skills.Save(pkg);
    }

    // A new character's profile has no data yet.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Load(ZPackage pkg)
    {
        if (pkg.Size() == 0)
        {
            return;
        }
        m_knownTexts.Clear();
        for (int i = pkg.ReadInt(); i > 0; i--)
        {
            m_knownTexts[pkg.ReadString()] = pkg.ReadString();
        }
        m_inventory.Load(pkg);
        m_skills.Load(pkg);
    }
}

public class BaseAI : MonoBehaviour
{
    // Players and creatures are enemies; creatures of any faction leave each other alone.
    public static bool IsEnemy(Character a, Character b)
    {
        return a.m_faction != b.m_faction && (a.m_faction == Character.Faction.Players || b.m_faction == Character.Faction.Players);
    }
}

public class CharacterDrop : MonoBehaviour
{
    [Serializable]
    public class Drop
    {
        public GameObject m_prefab;
        public int m_amountMin = 1, m_amountMax = 1;
        public float m_chance = 1f;
    }

    public List<Drop> m_drops = new List<Drop>();
}

public class ZSyncAnimation : MonoBehaviour
{
    public float m_speed = 1f;
    public void SetSpeed(float speed) => m_speed = speed;
}

public class VisEquipment : MonoBehaviour
{
    public Transform m_backShield;
}
