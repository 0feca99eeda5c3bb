/*
 * Tuning asset for the altar, holding the eitr shard prefab name and a list of armor recipes.
 * OnBeforeSerialize also stores the recipes in a hidden JSON string. RuntimeDeserialize rebuilds
 * Recipes from that string. Because OnAfterDeserialize does nothing, the rebuild happens only when
 * RuntimeDeserialize is called, as the altar does on first access. Each recipe names a source
 * item, the shard cost, the eitr, regen and armor modifiers, and the crafting time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Skyheim/Altar Tuning")]
public class SkyheimAltarTuning : ScriptableObject, ISerializationCallbackReceiver {
    [PrefabReferenceType(typeof(ItemDrop))]
    public string EitrShardPrefab;
    public List<SkyheimArmorRecipe> Recipes;

    [SerializeField, HideInInspector]
    string _recipesInternal;

    public void RuntimeDeserialize()
    {
        var json = SimpleJSON.JSONNode.Parse(_recipesInternal);
        // Replaces the list rather than appending, so repeated calls don't duplicate recipes.
        Recipes = new List<SkyheimArmorRecipe>();
        foreach (var recipe in json.AsArray) {
            Recipes.Add(new SkyheimArmorRecipe(recipe.Value));
        }
    }

    public void OnBeforeSerialize()
    {
        // A null list leaves the stored JSON unchanged.
        if (Recipes != null) {
            var j = CommonUtils.ToJSON(Recipes);
            _recipesInternal = j.ToString();
        }
    }

    public void OnAfterDeserialize()
    {
    }
}

[Serializable]
public class SkyheimArmorRecipe {
    public string SourceItemDrop;
    public int EitrShardsRequired;
    public float EitrModifier;
    public float EitrRegenModifier;
    public float ArmorModifier;
    public float CraftingTime = 30f;
    
    public SkyheimArmorRecipe() { }
    /// <summary>
    /// Every field, CraftingTime included, comes from the JSON, so the 30-second default applies
    /// only to the parameterless constructor.
    /// </summary>
    public SkyheimArmorRecipe(SimpleJSON.JSONNode j)
    {
        SourceItemDrop = (string)j["SourceItemDrop"];
        EitrShardsRequired = (int)j["EitrShardsRequired"];
        EitrModifier = (float)j["EitrModifier"];
        EitrRegenModifier = (float)j["EitrRegenModifier"];
        ArmorModifier = (float)j["ArmorModifier"];
        CraftingTime = (float)j["CraftingTime"];
    }

    public string GetImbueTooltip()
    {
        // Regen and armor lines appear only when non-zero. Both are fractions shown as percents:
        // 0.15 regen reads +15% and 0.1 armor reads -10%.
        string desc = $"Eitr Shards Required: <color=orange>{EitrShardsRequired}</color>\nMaximum Eitr: <color=orange>+{EitrModifier}</color>";
        if (EitrRegenModifier != 0) {
            desc += $"\nEitr Regen Modifier: <color=orange>+{EitrRegenModifier * 100}%</color>";
        }

        if (ArmorModifier != 0) {
            desc += $"\nArmor Modifier: <color=orange>-{ArmorModifier * 100}%</color>";
        }

        string duration = StatusEffect.GetTimeString(CraftingTime, true, true);
        desc += $"\nTime to Craft: <color=orange>{duration}</color>";
        return desc;
    }
}
