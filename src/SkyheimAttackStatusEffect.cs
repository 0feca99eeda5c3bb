/*
 * On trigger, applies the configured status effect to the player with weapon quality as its scale.
 * With no effect set, the trigger only succeeds.
 */
using UnityEngine;

public class SkyheimAttackStatusEffect : SkyheimAttack
{
    [SerializeField] private StatusEffect _statusEffect;

    public override bool OnAttackTrigger(Player player, Attack attack)
    {
        if (_statusEffect != null)
        {
            var scale = attack.GetWeapon().m_quality;
            player.GetSEMan().AddStatusEffect(_statusEffect, true, scale);
        }

        return true;
    }
}
