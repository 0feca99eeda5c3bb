// Stand-in for the game's attacks and hits: Attack, HitData, projectiles and area effects.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using Object = UnityEngine.Object;

public interface IDestructible
{
    void Damage(HitData hit);
}

public interface IProjectile
{
    void Setup(Character owner, Vector3 velocity, float hitNoise, HitData hitData, ItemDrop.ItemData item, ItemDrop.ItemData ammo);
    string GetTooltipString(int itemQuality);
}

[Serializable]
public class Attack
{
    public enum AttackType { Melee, HoldingMelee, Projectile }

    public AttackType m_attackType;
    public float m_attackRange = 2f;
    public GameObject m_attackProjectile;
    public float m_projectileVel = 10f;
    public int m_projectileBursts = 1;
    public float m_burstInterval;
    public float m_attackOffset;
    // Stand-in timing, in place of the animation events: trigger, end of the base attack, end of the attack.
    public float m_triggerTime = 0.2f, m_attackDoneTime = 0.5f, m_attackDuration = 1f;
    public Humanoid m_character;
    public ItemDrop.ItemData m_weapon;
    public ZSyncAnimation m_zanim;
    public int m_projectileBurstsFired;
    public bool m_attackDone;
    private float m_time, m_projectileFireTimer;
    private bool m_triggered, m_stopped;

    public Attack Clone() => (Attack)MemberwiseClone();
    public ItemDrop.ItemData GetWeapon() => m_weapon;
    public bool IsDone() => m_stopped;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Start(Humanoid character, ZSyncAnimation zanim, ItemDrop.ItemData weapon)
    {
        m_character = character;
        m_zanim = zanim;
        m_weapon = weapon;
        return HaveAmmo(character, weapon);
    }

    /// <summary>
    /// Any non-null weapon counts as having ammo in this stub, whereas the game checks the
    /// inventory for the ammo a weapon needs.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool HaveAmmo(Humanoid character, ItemDrop.ItemData weapon) => weapon != null;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update(float dt)
    {
        if (m_stopped)
        {
            return;
        }
        m_time += dt;
        if (!m_triggered && m_time >= m_triggerTime)
        {
            m_triggered = true;
            OnAttackTrigger();
        }
        else if (m_triggered && !m_attackDone)
        {
            UpdateProjectile(dt);
        }
        if (m_stopped)
        {
            return;
        }
        m_attackDone |= m_time >= m_attackDoneTime;
        if (m_time >= m_attackDuration)
        {
            Stop();
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnAttackTrigger()
    {
        if (m_attackType == AttackType.Projectile)
        {
            FireProjectileBurst();
            m_projectileFireTimer = m_burstInterval;
        }
        else
        {
            DoMeleeAttack();
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateProjectile(float dt)
    {
        if (m_attackType != AttackType.Projectile || m_projectileBurstsFired >= m_projectileBursts)
        {
            return;
        }
        m_projectileFireTimer -= dt;
        if (m_projectileFireTimer <= 0f)
        {
            m_projectileFireTimer = m_burstInterval;
            FireProjectileBurst();
        }
    }

    // One burst: the projectile appears in front of the attacker, shifted sideways by the attack offset.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void FireProjectileBurst()
    {
        Vector3 dir = m_character.GetAimDir(m_character.GetCenterPoint());
        Vector3 pos = m_character.GetCenterPoint() + dir + m_character.transform.right * m_attackOffset;
        var projectile = Object.Instantiate(m_attackProjectile, pos, Quaternion.LookRotation(dir));
        projectile.GetComponent<IProjectile>()?.Setup(m_character, dir * m_projectileVel, -1f, CreateHitData(), m_weapon, null);
        m_weapon.m_lastProjectile = projectile;
        m_projectileBurstsFired++;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Stop()
    {
        m_stopped = true;
        m_attackDone = true;
    }

    private void DoMeleeAttack()
    {
        var hitObjects = new HashSet<GameObject>();
        foreach (var collider in Physics.OverlapSphere(m_character.GetCenterPoint(), m_attackRange))
        {
            var target = Projectile.FindHitObject(collider);
            if (target == m_character.gameObject || !hitObjects.Add(target) || !target.TryGetComponent(out IDestructible destructible))
            {
                continue;
            }
            var hit = CreateHitData();
            hit.m_hitCollider = collider;
            hit.m_point = collider.bounds.center;
            hit.m_dir = (hit.m_point - m_character.transform.position).normalized;
            destructible.Damage(hit);
        }
    }

    private HitData CreateHitData()
    {
        var shared = m_weapon.m_shared;
        var hit = new HitData
        {
            m_damage = shared.m_damages,
            m_skill = shared.m_skillType,
            m_itemLevel = m_weapon.m_quality,
            m_statusEffectHash = shared.m_attackStatusEffect ? shared.m_attackStatusEffect.NameHash() : 0,
        };
        hit.SetAttacker(m_character);
        return hit;
    }
}

public class HitData
{
    /// <summary>
    /// This stub has one damage value, whereas the game splits damage into separate physical and
    /// elemental types.
    /// </summary>
    [Serializable]
    public struct DamageTypes
    {
        public float m_damage;
        public float GetTotalDamage() => m_damage;
    }

    public DamageTypes m_damage;
    public Vector3 m_point, m_dir;
    public Collider m_hitCollider;
    public ZDOID m_attacker = ZDOID.None;
    public int m_statusEffectHash;
    public int m_itemLevel;
    public Skills.SkillType m_skill;

    public float GetTotalDamage() => m_damage.GetTotalDamage();
    public HitData Clone() => (HitData)MemberwiseClone();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetAttacker(Character attacker) => m_attacker = attacker ? attacker.GetZDOID() : ZDOID.None;

    public Character GetAttacker()
    {
        var go = ZNetScene.instance ? ZNetScene.instance.FindInstance(m_attacker) : null;
        return go ? go.GetComponent<Character>() : null;
    }
}

/// <summary>
/// This stub's projectile only stores its setup and has no movement or collision, unlike the game's
/// projectile, which flies by its velocity and applies its hit when it strikes.
/// </summary>
public class Projectile : MonoBehaviour, IProjectile
{
    public Character m_owner;
    public Vector3 m_vel;
    public HitData m_hitData;

    public void Setup(Character owner, Vector3 velocity, float hitNoise, HitData hitData, ItemDrop.ItemData item, ItemDrop.ItemData ammo)
    {
        m_owner = owner;
        m_vel = velocity;
        m_hitData = hitData;
    }

    public string GetTooltipString(int itemQuality) => "";

    // The object a collider belongs to: its nearest destructible parent, else the collider's own object.
    public static GameObject FindHitObject(Collider collider)
    {
        var destructible = collider.GetComponentInParent<IDestructible>();
        return destructible is Component component ? component.gameObject : collider.gameObject;
    }
}

public class Aoe : MonoBehaviour
{
    public Skills.SkillType m_skill;
}
