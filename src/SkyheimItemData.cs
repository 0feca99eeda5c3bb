using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;

public class SkyheimItemData : MonoBehaviour
{
    /// <summary>
    /// Unity stores enum fields by number, so changing an existing value changes what saved assets
    /// mean.
    /// </summary>
    public enum ESkillType
    {
        None = 0,
        Swords = 1,
        Knives = 2,
        Clubs = 3,
        Polearms = 4,
        Spears = 5,
        Blocking = 6,
        Axes = 7,
        Bows = 8,
        vFireMagic = 9,
        vFrostMagic = 10,
        Unarmed = 11,
        Pickaxes = 12,
        WoodCutting = 13,

        Run = 102,
        Jump = 100,
        Sneak = 101,
        Swim = 103,

        NatureMagic = 200,
        HolyMagic = 201,
        FireMagic = 202,
        FrostMagic = 203,

        All = 999
    }

    public ESkillType SkillType;
    public float ManaUsed;
    public float ManaDrain;
    public float Cooldown;
    public bool Beneficial;

    /// <summary>
    /// Shared data whose description has been rewritten, so that instances sharing one are not
    /// appended to again. Keys are held weakly.
    /// </summary>
    static readonly ConditionalWeakTable<ItemDrop.ItemData.SharedData, object> s_described = new ConditionalWeakTable<ItemDrop.ItemData.SharedData, object>();

    /// <summary>
    /// Rewrites the shared description as the localized base text, once per shared data. A
    /// cooldown line and an eitr drain line are added only when those values are above zero.
    /// </summary>
    protected void Awake()
    {
        var item = GetComponent<ItemDrop>();
        if (s_described.TryGetValue(item.m_itemData.m_shared, out _))
        {
            return;
        }
        s_described.Add(item.m_itemData.m_shared, null);
        var description = new StringBuilder();
        description.AppendLine(skyheim.SkyheimPlugin.L(item.m_itemData.m_shared.m_description));
        if (Cooldown > 0)
        {
            description.AppendLine(skyheim.SkyheimPlugin.L("$sh_item_cooldown", StatusEffect.GetTimeString(Cooldown, true)));
        }

        if (ManaDrain > 0)
        {
            description.AppendLine(skyheim.SkyheimPlugin.L("$sh_item_eitr_drain", ManaDrain));
        }

        item.m_itemData.m_shared.m_description = description.ToString();
    }
}
