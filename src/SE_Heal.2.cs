/*
 * A heal-over-time effect. SetLevel derives the duration from skill level and the healing per tick
 * from item quality, and the base stats class then does the ticking. The tooltip shows the total
 * amount healed, rounded up.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Zenvodor/SE/Heal")]
public class SE_Heal : SE_Stats {
    [Header("SE_Heal")]
    [SerializeField, Tooltip("Increases amount healed by x per quality.")]
    private float _healthPerQuality = 5.0f;
    [SerializeField, Tooltip("Increases duration of effect by x% per skill level.")]
    private float _durationPerSkill = 0.01f;
    [SerializeField, Tooltip("Base amount to heal.")]
    private float _baseHealth = 40f;
    [SerializeField, Tooltip("Base duration.")]
    private float _baseDuration = 4f;

    public override void Setup(Character character) {
        base.Setup(character);
    }

    public override void SetLevel(int itemLevel, float skillLevel) {
        // Example: a skill of 50 with the default 0.01 gives a multiplier of 1.5, so the duration
        // becomes 6 seconds.
        float durationMult = 1f + _durationPerSkill * skillLevel;
        m_healthOverTimeDuration = _baseDuration * durationMult;
        m_ttl = m_healthOverTimeDuration;
        m_healthOverTimeTicks = m_healthOverTimeDuration / m_healthOverTimeInterval;
        // Total healing is (base + quality bonus) × durationMult, split across the ticks. Example:
        // 40 + 5 at level 2 gives 45; with 6 ticks at a 1 second interval and a multiplier of 1.5,
        // each tick heals 11.25, for 67.5 in total.
        m_healthOverTimeTickHP = (_baseHealth + _healthPerQuality * (itemLevel - 1)) / m_healthOverTimeTicks * durationMult;
        base.SetLevel(itemLevel, skillLevel);
    }

    public override string GetTooltipString() {
        // Rounds the total upward, so 67.5 is shown as 68.
        int healthMod = Mathf.CeilToInt(m_healthOverTimeTickHP * m_healthOverTimeTicks);
        string time = StatusEffect.GetTimeString(m_ttl, true, false);

        return $"{m_tooltip}\n" +
            $"Heals for <color=orange>{healthMod}</color> over <color=orange>{time}</color>";
    }
}
