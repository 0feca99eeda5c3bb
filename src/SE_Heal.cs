/*
 * Heal-over-time effect whose total healing rises with item quality and whose duration rises with
 * skill level. SetLevel derives the per-tick heal before handing off to the base class, and the
 * tooltip reports the total rounded up.
 */
using skyheim;
using UnityEngine;

[CreateAssetMenu(menuName = "Skyheim/SE/Heal")]
public class SE_Heal : SE_Stats {
    [Header("SE_Heal")]
    [SerializeField, Tooltip("Increases amount healed by x per quality.")]
    float _healthPerQuality = 5;

    [SerializeField, Tooltip("Increases duration of effect by x% per skill level.")]
    float _durationPerSkill = 0.01f;

    [SerializeField, Tooltip("Base amount to heal.")]
    float _baseHealth = 40;

    [SerializeField, Tooltip("Base duration.")]
    float _baseDuration = 4;

    public override void Setup(Character character)
    {
        base.Setup(character);
    }

    public override void SetLevel(int itemLevel, float skillLevel)
    {
        // The same multiplier stretches the duration and scales the total heal, so higher skill
        // both lengthens and strengthens the effect.
        float durationMult = 1 + _durationPerSkill * skillLevel;
        m_healthOverTimeDuration = _baseDuration * durationMult;
        m_ttl = m_healthOverTimeDuration;
        m_healthOverTimeTicks = m_healthOverTimeDuration / m_healthOverTimeInterval;
        // Example with defaults, a 1-second interval and item level 1: at skill 0 there are 4
        // ticks of 10 HP. At skill 50 the multiplier is 1.5, so there are 6 ticks of 40/6·1.5 = 10
        // HP, totalling 60.
        m_healthOverTimeTickHP = ((_baseHealth + _healthPerQuality * (itemLevel - 1)) / m_healthOverTimeTicks) * durationMult;
        base.SetLevel(itemLevel, skillLevel);
    }

    public override string GetTooltipString()
    {
        int totalHealed = Mathf.CeilToInt(m_healthOverTimeTickHP * m_healthOverTimeTicks);
        string duration = GetTimeString(m_ttl);
        string detailedDesc = SkyheimPlugin.L("$sh_se_rune_heal_desc_detailed", totalHealed, duration);
        return m_tooltip + "\n" + detailedDesc;
    }
}
