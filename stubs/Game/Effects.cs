// Stand-in for the game's status effects (SEMan, StatusEffect, SE_Stats, SE_Wet) and effect lists.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using Object = UnityEngine.Object;

[Serializable]
public class EffectList
{
    [Serializable]
    public class EffectData
    {
        public GameObject m_prefab;
        public bool m_enabled = true;
        public int m_variant = -1;
        public bool m_attach;
        public bool m_scale;
    }

    public EffectData[] m_effectPrefabs = new EffectData[0];

    public GameObject[] Create(Vector3 basePos, Quaternion baseRot, Transform baseParent = null, float scale = 1f, int variant = -1)
    {
        var created = new List<GameObject>();
        foreach (var effect in m_effectPrefabs)
        {
            if (!effect.m_enabled || !effect.m_prefab || (variant >= 0 && effect.m_variant >= 0 && effect.m_variant != variant))
            {
                continue;
            }
            var go = Object.Instantiate(effect.m_prefab, basePos, baseRot);
            if (effect.m_attach && baseParent)
            {
                go.transform.SetParent(baseParent);
            }
            if (effect.m_scale)
            {
                go.transform.localScale = Vector3.one * scale;
            }
            created.Add(go);
        }
        return created.ToArray();
    }
}

public class StatusEffect : ScriptableObject
{
    public string m_name = "";
    public string m_tooltip = "";
    public Sprite m_icon;
    public float m_ttl;
    public EffectList m_startEffects = new EffectList();
    public float m_time;
    public Character m_character;
    public GameObject[] m_startEffectInstances;

    // Effects are known by the stable hash of their asset name.
    public int NameHash() => name.GetStableHashCode();
    public StatusEffect Clone() => (StatusEffect)MemberwiseClone();
    public bool IsDone() => m_ttl > 0f && m_time > m_ttl;
    public void ResetTime() => m_time = 0f;
    public virtual string GetTooltipString() => m_tooltip;
    public virtual void SetLevel(int itemLevel, float skillLevel) { }
    public virtual void UpdateStatusEffect(float dt) => m_time += dt;
    public virtual void ModifySpeed(float baseSpeed, ref float speed, Character character, Vector3 dir) { }
    public virtual void Stop() => RemoveStartEffects();

    public virtual void Setup(Character character)
    {
        m_character = character;
        TriggerStartEffects();
    }

    protected void TriggerStartEffects()
    {
        RemoveStartEffects();
        int playerModel = m_character is Player player ? player.GetPlayerModel() : -1;
        m_startEffectInstances = m_startEffects.Create(m_character.GetCenterPoint(), m_character.transform.rotation, m_character.transform, m_character.GetRadius() * 2f, playerModel);
    }

    public void RemoveStartEffects()
    {
        foreach (var go in m_startEffectInstances ?? new GameObject[0])
        {
            Object.Destroy(go);
        }
        m_startEffectInstances = null;
    }

    public static string GetTimeString(float time, bool sufix = false, bool alwaysShowMinutes = false)
    {
        int total = Mathf.Max(0, Mathf.FloorToInt(time)), minutes = total / 60, seconds = total % 60;
        if (minutes > 0 || alwaysShowMinutes)
        {
            return sufix ? $"{minutes}m {seconds:00}s" : $"{minutes}:{seconds:00}";
        }
        return sufix ? $"{seconds}s" : seconds.ToString();
    }
}

public class SE_Stats : StatusEffect
{
    public float m_healthOverTimeDuration, m_healthOverTimeInterval = 5f, m_healthOverTimeTicks, m_healthOverTimeTickHP;
    public float m_staminaOverTime, m_staminaOverTimeDuration;

    // Health (ticks × per tick) and stamina over time are given out evenly over their durations.
    public override void UpdateStatusEffect(float dt)
    {
        base.UpdateStatusEffect(dt);
        // m_healthOverTimeInterval is not used in this stub, so health comes every frame, whereas
        // the game heals in ticks, one per interval.
        float health = m_healthOverTimeTickHP * m_healthOverTimeTicks * Share(m_healthOverTimeDuration, dt);
        if (health > 0f)
        {
            m_character.Heal(health);
        }
        float stamina = m_staminaOverTime * Share(m_staminaOverTimeDuration, dt);
        if (stamina > 0f && m_character is Player player)
        {
            player.AddStamina(stamina);
        }
    }

    private float Share(float duration, float dt) => duration > 0f ? Mathf.Max(0f, Mathf.Min(m_time, duration) - (m_time - dt)) / duration : 0f;
}

public class SE_Wet : SE_Stats
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void UpdateStatusEffect(float dt) => base.UpdateStatusEffect(dt);
}

public class SEMan
{
    private readonly Character m_character;
    private readonly List<StatusEffect> m_statusEffects = new List<StatusEffect>();

    public SEMan(Character character) => m_character = character;

    public StatusEffect GetStatusEffect(int nameHash) => m_statusEffects.Find(x => x.NameHash() == nameHash);
    public bool HaveStatusEffect(int nameHash) => GetStatusEffect(nameHash) != null;

    // An effect already running is kept (its time reset when asked); a new one is a copy of the given one.
    public StatusEffect AddStatusEffect(StatusEffect statusEffect, bool resetTime = false, int itemLevel = 0, float skillLevel = 0f)
    {
        var existing = GetStatusEffect(statusEffect.NameHash());
        if (existing != null)
        {
            if (resetTime)
            {
                existing.ResetTime();
                existing.SetLevel(itemLevel, skillLevel);
            }
            return existing;
        }
        var effect = statusEffect.Clone();
        m_statusEffects.Add(effect);
        effect.Setup(m_character);
        effect.SetLevel(itemLevel, skillLevel);
        return effect;
    }

    public StatusEffect AddStatusEffect(int nameHash, bool resetTime = false, int itemLevel = 0, float skillLevel = 0f)
    {
        var effect = ObjectDB.instance ? ObjectDB.instance.GetStatusEffect(nameHash) : null;
        return effect != null ? AddStatusEffect(effect, resetTime, itemLevel, skillLevel) : null;
    }

    public bool RemoveStatusEffect(int nameHash, bool quiet = false)
    {
        var effect = GetStatusEffect(nameHash);
        if (effect == null)
        {
            return false;
        }
        effect.Stop();
        m_statusEffects.Remove(effect);
        return true;
    }

    public void Update(float dt)
    {
        foreach (var effect in m_statusEffects.ToArray())
        {
            effect.UpdateStatusEffect(dt);
        }
        foreach (var effect in m_statusEffects.FindAll(x => x.IsDone()))
        {
            effect.Stop();
            m_statusEffects.Remove(effect);
        }
    }

    public void ModifySpeed(float baseSpeed, ref float speed, Character character, Vector3 dir)
    {
        foreach (var effect in m_statusEffects)
        {
            effect.ModifySpeed(baseSpeed, ref speed, character, dir);
        }
    }
}
