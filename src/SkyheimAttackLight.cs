/*
 * Toggle-style start. It refuses a start within 0.5 s of the last one. If the weapon's last
 * projectile still exists, it destroys that projectile and refuses the start instead.
 */
using UnityEngine;

public class SkyheimAttackLight : SkyheimAttack
{
    private float _cooldownStart;

    public override bool OnAttackStart(Attack attack, Player player, ItemDrop.ItemData weapon)
    {
        // A _cooldownStart of 0 means no earlier start.
        if (_cooldownStart > 0 && Time.time - _cooldownStart < 0.5f)
        {
            return false;
        }

        _cooldownStart = Time.time;
        
        var prevThrowable = weapon.m_lastProjectile;
        if (prevThrowable != null)
        {
            ZNetScene.instance.Destroy(prevThrowable);
            weapon.m_lastProjectile = null;
            return false;
        }

        return true;
    }
}
