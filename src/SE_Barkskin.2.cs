/*
 * A status effect that trades stamina for armor. On a player, Setup spends the stamina the effect
 * removes and caches that amount. SetLevel then caps the armor bonus at that amount and at a
 * maximum that scales with quality, and sets the duration from skill level. ModifyMaxStamina
 * returns the reduced maximum, and the start effects attach to the player's back shield transform.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Zenvodor/SE/Barkskin")]
public class SE_Barkskin : StatusEffect {
    [Header("SE_Barskin")]
    [SerializeField]
    private float _maxArmor;
    [SerializeField]
    private float _staminaMultiplier;
    [SerializeField]
    private float _maxArmorPerQuality;
    [SerializeField]
    private float _baseDuration;
    [SerializeField]
    private float _durationMultiplierPerSkillLevel;

    /// <summary>
    /// Holds the stamina spent in Setup. It stays null until a player is set up, and in that case
    /// SetLevel computes the amount from the local player instead.
    /// </summary>
    private int? _staminaModifier;

    private int _armorModifier;
    public float ArmorModifier => _armorModifier;

    public override void Setup(Character character) {
        m_character = character;
        if (character is Player player) {
            _staminaModifier = GetStaminaModifier(player);
            player.UseStamina(_staminaModifier.Value, false);
        }
        TriggerStartEffects();
    }

    protected void TriggerStartEffects() {
        base.RemoveStartEffects();
        Transform transform = m_character.transform;
        int playerModel = -1;
        if (m_character is Player player) {
            playerModel = player.GetPlayerModel();
            // For players the effects are parented to the back shield point; other characters use
            // their own transform.
            transform = player.GetComponent<VisEquipment>().m_backShield;
        }

        float radius = m_character.GetRadius();
        m_startEffectInstances = m_startEffects.Create(m_character.GetCenterPoint(), m_character.transform.rotation, transform, radius * 2f, playerModel);
    }

    public override void SetLevel(int itemLevel, float skillLevel) {
        // Uses the cached amount when Setup ran for a player, and otherwise the local player's
        // maximum stamina.
        float staminaChange = _staminaModifier ?? GetStaminaModifier(null);
        // Armor equals the stamina removed, capped by quality. For example, stamina 25, _maxArmor
        // 20, per-quality 5 and item level 3 give a cap of 30, so the armor bonus is 25.
        _armorModifier = Mathf.FloorToInt(Mathf.Min(staminaChange, _maxArmor + _maxArmorPerQuality * (itemLevel - 1)));

        // Duration grows linearly with skill. For example, base 10, multiplier 0.02 and skill 50
        // give 10 + 10 = 20 seconds.
        m_ttl = _baseDuration + _baseDuration * _durationMultiplierPerSkillLevel * skillLevel;
        base.SetLevel(itemLevel, skillLevel);
    }

    public override string GetTooltipString() {
        string time = StatusEffect.GetTimeString(m_ttl, true, false);

        return $"{m_tooltip}\n" +
            $"Increases armor by <color=orange>{_armorModifier}</color>" +
            $"\nReduces stamina by <color=orange>{_staminaMultiplier * 100}%</color>" +
            $"\nLasts for <color=orange>{time}</color>";
    }

    public float ModifyMaxStamina(float maxStamina) {
        return maxStamina * (1f - _staminaMultiplier);
    }

    private int GetStaminaModifier(Player player) {
        float max = player == null ? Player.m_localPlayer.m_maxStamina : player.m_maxStamina;
        float result = max * (1f - _staminaMultiplier);
        // Returns the stamina removed, floored. For example, max 100 and multiplier 0.25 give a
        // result of 75, so the method returns 25.
        return Mathf.FloorToInt(max - result);
    }
}
