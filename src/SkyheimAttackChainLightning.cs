/*
 * Chain lightning attack that picks its target when the attack starts and hands it to the
 * projectile once it fires. OnAttackStart needs the weapon's projectile prefab to be a ChainAoe,
 * and it takes the first valid hit object inside a capsule along the aim. The target is kept per
 * Attack in _targets until OnProjectileFired triggers the projectile on it. With no target, the
 * player sees a centre message and the start returns false.
 */
using System.Collections.Generic;
using UnityEngine;

public class SkyheimAttackChainLightning : SkyheimAttack
{
    public float Range = 25;
    /// <summary>
    /// Holds the target chosen at attack start until the projectile fires. The entry is removed when
    /// the projectile fires, even if its target is gone.
    /// </summary>
    private readonly Dictionary<Attack, GameObject> _targets = new Dictionary<Attack, GameObject>();

    public override bool OnAttackStart(Attack attack, Player player, ItemDrop.ItemData weapon)
    {
        var baseProjectile = weapon.m_shared.m_attack.m_attackProjectile;
        if (baseProjectile == null)
        {
            return false;
        }

        var target = GetTarget(player, baseProjectile.GetComponent<IProjectile>());
        if (target == null)
        {
            player.Message(MessageHud.MessageType.Center, "No target in range");
            return false;
        }

        _targets[attack] = target;
        return true;
    }

    private GameObject GetTarget(Player player, IProjectile projectile)
    {
        // Other projectile types yield no target, so OnAttackStart reports "No target in range"
        // for them too.
        if (!(projectile is ChainAoe chainPiercingProjectile))
        {
            return null;
        }

        int mask = chainPiercingProjectile.GetRayMask();
        var startPoint = player.GetCenterPoint();
        var endPoint = startPoint + player.GetAimDir(startPoint) * Range;

        // The capsule has radius 1 and runs from the player's centre out to Range (25 by default)
        // along the aim. The first collider that maps to a valid hit object is taken.
        foreach (var maybeTarget in Physics.OverlapCapsule(startPoint, endPoint, 1, mask, QueryTriggerInteraction.Ignore))
        {
            var o = Projectile.FindHitObject(maybeTarget);
            if (o && chainPiercingProjectile.IsValidTarget(player, o))
            {
                return o;
            }
        }

        return null;
    }


    public override void OnProjectileFired(Player player, Attack attack, IProjectile projectile)
    {
        // TryGetValue leaves target null when nothing was stored for this attack.
        _targets.TryGetValue(attack, out var target);
        _targets.Remove(attack);
        if (target != null)
        {
            if (projectile is ChainAoe chainPiercingProjectile)
            {
                chainPiercingProjectile.Trigger(target);
            }
        }
    }
}
