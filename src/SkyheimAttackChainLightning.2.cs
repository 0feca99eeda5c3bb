/*
 * Chain lightning attack that picks its target when the attack starts and hands it to the ChainAoe
 * projectile once that same attack fires. OnAttackStart searches a capsule along the aim direction
 * and refuses the attack with a message when nothing valid is in range, so no projectile fires
 * without a target. The found target is stored per Attack in _targets, and OnProjectileFired takes
 * it out and calls Trigger with it.
 */
using System.Collections.Generic;
using UnityEngine;

// ReSharper disable once CheckNamespace
public class SkyheimAttackChainLightning : SkyheimAttack
{
    /// <summary>
    /// Holds the target picked at attack start until the projectile for that same attack is fired;
    /// the entry is removed then, even if its target is gone.
    /// </summary>
    private readonly Dictionary<Attack, GameObject> _targets = new Dictionary<Attack, GameObject>();

    /// <summary>
    /// Length in world units of the target search, measured from the player's center point along
    /// the aim direction.
    /// </summary>
    public float Range = 25.0f;

    public override bool OnAttackStart(Attack attack, Player player, ItemDrop.ItemData weapon)
    {
        var projectilePrefab = weapon.m_shared.m_attack.m_attackProjectile;
        if (projectilePrefab == null)
        {
            return false;
        }

        var targetObj = GetTarget(player, projectilePrefab.GetComponent<IProjectile>());
        if (targetObj == null)
        {
            player.Message(MessageHud.MessageType.Center, "No target in range");
            return false;
        }

        _targets[attack] = targetObj;
        return true;
    }

    private GameObject GetTarget(Player player, IProjectile projectile)
    {
        // Only a ChainAoe supplies the ray mask and the validity test, so any other projectile
        // type yields no target and the attack is refused.
        var chainProjectile = projectile as ChainAoe;
        if (chainProjectile == null)
        {
            return null;
        }

        var rayMask = chainProjectile.GetRayMask();
        var center  = player.GetCenterPoint();
        var end     = center + player.GetAimDir(center) * Range;
        // Capsule of radius 1 that ignores trigger colliders; the first collider whose hit object
        // passes IsValidTarget wins, in the order OverlapCapsule returns them.
        foreach (var collider in Physics.OverlapCapsule(center, end, 1.0f, rayMask, QueryTriggerInteraction.Ignore))
        {
            var hitObj = Projectile.FindHitObject(collider);
            if (hitObj && chainProjectile.IsValidTarget(player, hitObj))
            {
                return hitObj;
            }
        }

        return null;
    }

    public override void OnProjectileFired(Player player, Attack attack, IProjectile projectile)
    {
        _targets.TryGetValue(attack, out var targetObj);
        _targets.Remove(attack);
        if (targetObj != null)
        {
            if (projectile is ChainAoe chainAoe)
            {
                chainAoe.Trigger(targetObj);
            }
        }
    }
}
