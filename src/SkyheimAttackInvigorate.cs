/*
 * Rescales a stamina-over-time status effect by weapon quality, applies it, and grants part of max
 * stamina at once.
 */
using UnityEngine;

public class SkyheimAttackInvigorate : SkyheimAttack
{
    [SerializeField]
    private SE_Stats _statusEffect;

    public override bool OnAttackTrigger(Player player, Attack attack)
    {
        // Quality 1 gives scale 0: 10 s, 20 stamina over time, and 20% of max stamina now. Quality
        // 3 gives 30 s, 70, and 30%. The values are written into the _statusEffect asset itself.
        var scale = Mathf.Max(0, attack.GetWeapon().m_quality - 1);
        _statusEffect.m_staminaOverTimeDuration = 10 + 10 * scale;
        _statusEffect.m_ttl = _statusEffect.m_staminaOverTimeDuration;
        _statusEffect.m_staminaOverTime = 20 + 25 * scale;

        player.GetSEMan().AddStatusEffect(_statusEffect, true);

        var staminaGain = 0.2f + scale * 0.05f;
        player.AddStamina(player.GetMaxStamina() * staminaGain);


        return true;
    }
}
