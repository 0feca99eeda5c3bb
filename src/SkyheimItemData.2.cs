/*
 * Per-item skill, mana and cooldown settings, kept next to an ItemDrop. In Awake, the cooldown,
 * mana cost and mana drain are appended to the item's description, each only when above zero.
 */
using System.Text;
using UnityEngine;

// ReSharper disable once CheckNamespace
public class SkyheimItemData : MonoBehaviour
{
    /// <summary>
    /// Values come in blocks: weapon and tool skills from 1, movement from 100, magic schools from
    /// 200, and All at 999.
    /// </summary>
    public enum ESkillType
    {
        None        = 0,
        Swords      = 1,
        Knives      = 2,
        Clubs       = 3,
        Polearms    = 4,
        Spears      = 5,
        Blocking    = 6,
        Axes        = 7,
        Bows        = 8,
        vFireMagic  = 9,
        vFrostMagic = 10,
        Unarmed     = 11,
        Pickaxes    = 12,
        WoodCutting = 13,

        Jump  = 100,
        Sneak = 101,
        Run   = 102,
        Swim  = 103,

        NatureMagic = 200,
        HolyMagic   = 201,
        FireMagic   = 202,
        FrostMagic  = 203,
        
        All = 999,
    }

    public ESkillType    SkillType;
    public float         ManaUsed;
    public float         ManaDrain;
    public float         Cooldown;
    public bool          Beneficial;

    protected void Awake()
    {
        var itemDrop = GetComponent<ItemDrop>();

        var builder = new StringBuilder();
        builder.AppendLine(itemDrop.m_itemData.m_shared.m_description);

        if (Cooldown > 0.0f)
        {
            builder.AppendLine("Cooldown: " + StatusEffect.GetTimeString(Cooldown, true));
        }

        if (ManaUsed > 0.0f)
        {
            builder.AppendLine($"Mana: {ManaUsed}");
        }
        
        if (ManaDrain > 0.0f)
        {
            builder.AppendLine($"Drains {ManaDrain} mana while held");
        }

        // The built text replaces the description in the shared data: with ManaUsed 10, the
        // original text is followed by the line "Mana: 10".
        itemDrop.m_itemData.m_shared.m_description = builder.ToString();
    }
}
