/*
 * Grants a stamina regen effect and an instant stamina gain, both scaled by weapon quality.
 * Quality 1 gives 10 of duration at 20 regen plus 20% of max stamina; quality 3 gives 30 at 70
 * plus 30%.
 */
using UnityEngine;

// ReSharper disable once CheckNamespace
public class SkyheimAttackInvigorate : SkyheimAttack
{
    [SerializeField] private SE_Stats _statusEffect;

    public override bool OnAttackTrigger(Player player, Attack attack)
    {
        var qualityBonus = Mathf.Max(0, attack.GetWeapon().m_quality-1);
        _statusEffect.m_staminaOverTimeDuration = 10f + (10f * qualityBonus);
        _statusEffect.m_ttl = _statusEffect.m_staminaOverTimeDuration;
        _statusEffect.m_staminaOverTime = 20f + (25f * qualityBonus);
        
        player.GetSEMan().AddStatusEffect(_statusEffect, true);
        var instantStaminaPercent = 0.2f + (qualityBonus * 0.05f);
        player.AddStamina(player.GetMaxStamina() * instantStaminaPercent);
        return true;
    }
}
