/*
 * Toggles a light projectile. Starting while the weapon's last projectile still exists destroys it
 * and cancels the attack, and a start within 0.5 of the previous one is refused.
 */
using UnityEngine;

// ReSharper disable once CheckNamespace
public class SkyheimAttackLight : SkyheimAttack
{
    private float _cooldownStart;

    public override bool OnAttackStart(Attack attack, Player player, ItemDrop.ItemData weapon)
    {
        if (_cooldownStart > 0.0f && Time.time - _cooldownStart < 0.5f)
        {
            return false;
        }

        _cooldownStart = Time.time;

        var lastProjectile = weapon.m_lastProjectile;
        if (lastProjectile != null)
        {
            ZNetScene.instance.Destroy(lastProjectile);
            weapon.m_lastProjectile = null;
            return false;
        }

        return true;
    }
}
