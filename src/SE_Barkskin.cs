/*
 * Status effect that trades stamina for armor. On setup a player pays a fraction of maximum
 * stamina, and the armor granted equals that cost, capped by a maximum that grows with item
 * quality. Setup stores the cost so the later SetLevel uses the same figure; if SetLevel runs
 * without it, the local player's maximum stamina is used instead. Duration scales with skill
 * level, and on players the start visuals attach to the back-shield joint.
 */
using skyheim;
using UnityEngine;

[CreateAssetMenu(menuName = "Skyheim/SE/Barkskin")]
public class SE_Barkskin : StatusEffect {
    [Header("SE_Barskin")]
    [SerializeField]
    float _maxArmor;

    [SerializeField]
    float _staminaMultiplier;

    [SerializeField]
    float _maxArmorPerQuality;

    [SerializeField]
    float _baseDuration;

    [SerializeField]
    float _durationMultiplierPerSkillLevel;

    int? _staminaModifier;
    int _armorModifier;

    public float ArmorModifier => _armorModifier;

    public override void Setup(Character character)
    {
        m_character = character;
        if (character is Player p) {
            _staminaModifier = GetStaminaModifier(p);
            p.UseStamina(_staminaModifier.Value);
        }
        TriggerStartEffects();
    }

    protected void TriggerStartEffects()
    {
        // Earlier visual instances are removed first, so repeated triggers don't stack effects.
        RemoveStartEffects();
        Transform attachJoint = m_character.transform;
        int playerModel = -1;
        if (m_character is Player player) {
            playerModel = player.GetPlayerModel();
            attachJoint = player.GetComponent<VisEquipment>().m_backShield;
        }
        Vector3 point = m_character.GetCenterPoint();
        float radius = m_character.GetRadius();
        m_startEffectInstances = m_startEffects.Create(point, m_character.transform.rotation, attachJoint, radius * 2, playerModel);
    }

    public override void SetLevel(int itemLevel, float skillLevel)
    {
        float stamina = _staminaModifier ?? GetStaminaModifier(null);

        // Example: 100 maximum stamina with a 0.3 multiplier costs 30 stamina. With a maximum
        // armor of 20 plus 5 per quality at item level 3, the cap is 30, so armor is 30.
        _armorModifier = Mathf.FloorToInt(Mathf.Min(stamina, _maxArmor + _maxArmorPerQuality * (itemLevel - 1)));

        // Duration grows linearly: a base of 10 with 0.01 per skill level at skill 50 gives 15
        // seconds.
        m_ttl = _baseDuration + _baseDuration * _durationMultiplierPerSkillLevel * skillLevel;
        base.SetLevel(itemLevel, skillLevel);
    }
    
    public override string GetTooltipString()
    {
        string duration = GetTimeString(m_ttl);
        string detailedDesc = SkyheimPlugin.L("$sh_se_rune_barskin_desc_detailed", _armorModifier, _staminaMultiplier * 100, duration);
        return m_tooltip + "\n" + detailedDesc;
    }

    /// <summary>
    /// Lowers maximum stamina by the same fraction whose difference Setup charged.
    /// </summary>
    public float ModifyMaxStamina(float maxStamina)
    {
        return maxStamina * (1 - _staminaMultiplier);
    }

    private int GetStaminaModifier(Player player) {
        var maxStamina = player == null ? Player.m_localPlayer.m_maxStamina : player.m_maxStamina;
        var newStamina = maxStamina * (1 - _staminaMultiplier);
        return Mathf.FloorToInt(maxStamina - newStamina);
    }
}
