/*
 * One imbue recipe: the source item, shard cost, Eitr and armor modifiers, and crafting time. It
 * can be built from a JSON node and can format its own tooltip text.
 */
using SimpleJSON;
using System;
using UnityEngine;

[Serializable]
public class ZenvodorArmorRecipe {
    [PrefabReferenceType(typeof(ItemDrop))]
    public string SourceItemDrop;

    public int EitrShardsRequired;
    public float EitrModifier;
    public float EitrRegenModifier;
    public float ArmorModifier;

    public float CraftingTime = 30f;

    public ZenvodorArmorRecipe() { }

    /// <summary>
    /// Assigns each field from the key of the same name, which also replaces the 30 second default
    /// crafting time.
    /// </summary>
    public ZenvodorArmorRecipe(JSONNode j) {
        SourceItemDrop = j["SourceItemDrop"];
        EitrShardsRequired = j["EitrShardsRequired"];
        EitrModifier = j["EitrModifier"];
        EitrRegenModifier = j["EitrRegenModifier"];
        ArmorModifier = j["ArmorModifier"];
        CraftingTime = j["CraftingTime"];
    }

    public string GetImbueTooltip() {
        string text = $"Eitr Shards Required: <color=orange>{EitrShardsRequired}</color>" +
            $"\nMaximum Eitr: <color=orange>+{EitrModifier}</color>";

        if (EitrRegenModifier != 0f) {
            // Regeneration is shown as a percentage; for example, 0.15 appears as +15%. A modifier
            // of zero leaves the line out.
            text += $"\nEitr Regen Modifier: <color=orange>+{EitrRegenModifier * 100}%</color>";
        }

        if (ArmorModifier != 0f) {
            // The armor modifier is shown as a reduction; for example, 0.1 appears as -10%.
            text += $"\nArmor Modifier: <color=orange>-{ArmorModifier * 100}%</color>";
        }

        string time = StatusEffect.GetTimeString(CraftingTime, true, true);
        text += $"\nTime to Craft: <color=orange>{time}</color>";

        return text;
    }
}
