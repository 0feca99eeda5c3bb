/*
 * Harmony patches that let per-item custom data change armor pieces. Keys in m_customData add
 * maximum eitr and eitr regen from the worn chest, helmet and leg items, cut armor by a fraction,
 * replace the shown name and extend the tooltip. Create applies every patch in the class at once,
 * and defaults keep items without these keys as before.
 */
using HarmonyLib;
using UnityEngine;
// ReSharper disable PossiblyImpureMethodCallOnReadonlyVariable
// ReSharper disable PossibleNullReferenceException

// ReSharper disable InconsistentNaming
// ReSharper disable UnusedMember.Global

// ReSharper disable once CheckNamespace
namespace skyheim
{
    public class SkyheimArmor
    {
        public static void Create(Harmony harmony)
        {
            harmony.PatchAll(typeof(SkyheimArmor));
        }

        #region Eitr modifier
        [HarmonyPatch(typeof(Player), "SetMaxEitr"), HarmonyPrefix]
        public static bool Player_SetMaxEitr_Prefix(Player __instance, ref float eitr)
        {
            var totalModifier = 0.0f;

            void AccumulateItem(ItemDrop.ItemData data)
            {
                if (data != null)
                {
                    // Read as an integer with default 0: a chest with 20 and a helmet with 10 give
                    // +30 maximum eitr.
                    totalModifier += CommonUtils.Get(data.m_customData, "sh_mod_eitr", 0);
                }
            }
            AccumulateItem(__instance.m_chestItem);
            AccumulateItem(__instance.m_helmetItem);
            AccumulateItem(__instance.m_legItem);
            eitr += totalModifier;
            return true;
        }

        [HarmonyPatch(typeof(Player), "GetEquipmentEitrRegenModifier"), HarmonyPostfix]
        public static void Player_GetEquipmentEitrRegenModifier_Postfix(Player __instance, ref float __result)
        {
            var totalModifier = 0.0f;

            void AccumulateItem(ItemDrop.ItemData data)
            {
                if (data != null)
                {
                    totalModifier += CommonUtils.Get(data.m_customData, "sh_mod_eitr_regen", 0.0f);
                }
            }
            AccumulateItem(__instance.m_chestItem);
            AccumulateItem(__instance.m_helmetItem);
            AccumulateItem(__instance.m_legItem);
            __result += totalModifier;
        }
        #endregion

        #region Stat substitution (name)
        [HarmonyPatch(typeof(ItemDrop), "GetHoverName"), HarmonyPostfix]    
        public static void ItemDrop_GetHoverName_Postfix(ItemDrop __instance, ref string __result)
        {
            if (__instance.m_itemData != null)
            {
                __result = Localization.instance.Localize(CommonUtils.Get(__instance.m_itemData.m_customData, "sh_mod_name", __result));
            }
        }

        [HarmonyPatch(typeof(ItemDrop), "GetHoverText"), HarmonyPostfix]    
        public static void ItemDrop_GetHoverText_Postfix(ItemDrop __instance, ref string __result)
        {
            if (__instance.m_itemData != null)
            {
                var customName = CommonUtils.Get<string>(__instance.m_itemData.m_customData, "sh_mod_name", null);
                if (customName != null)
                {
                    var baseName = Localization.instance.Localize(__instance.m_itemData.m_shared.m_name);
                    __result = Localization.instance.Localize(__result.Replace(baseName, customName));
                }
            }
        }
        #endregion

        [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetArmor), new []{typeof(int), typeof(float)}), HarmonyPostfix]
        public static void ItemDrop_GetArmor_Postfix(ItemDrop.ItemData __instance, ref float __result)
        {
            // This early return is what keeps items without the key from being rounded and raised
            // to 1.
            if (!__instance.m_customData.ContainsKey("sh_mod_armor"))
            {
                return;
            }
            var armorMod = CommonUtils.Get(__instance.m_customData, "sh_mod_armor", 0.0f);
            // sh_mod_armor is a fractional cut: 0.25 on 40 armor gives 30. The result is rounded
            // and never below 1; items without it keep their armor.
            __result = Mathf.Round(Mathf.Max(1.0f, __result - (__result * armorMod)));
        }
        
        [HarmonyPatch(typeof(ItemDrop.ItemData), "GetTooltip", new System.Type[]{}), HarmonyPostfix]    
        public static void ItemDrop_GetTooltip_Postfix(ItemDrop.ItemData __instance, ref string __result)
        {
            // Read as a string so the value is printed as stored.
            var eitrMod = CommonUtils.Get<string>(__instance.m_customData, "sh_mod_eitr", null);
            if (eitrMod != null)
            {
                var toolTipProcGain = "\n\nEitr Imbued" +
                                      "\nMaximum Eitr: <color=orange>+" + eitrMod + "</color>";
                var eitrRegenMod = CommonUtils.Get(__instance.m_customData, "sh_mod_eitr_regen", 0.0f);
                if (eitrRegenMod > 0.0f)
                {
                    toolTipProcGain += $"\nEitr Regen: <color=orange>+{(int)(eitrRegenMod * 100.0f)}%</color>";
                }
                
                var armorMod = CommonUtils.Get(__instance.m_customData, "sh_mod_armor", 0.0f);
                if (armorMod > 0.0f)
                {
                    toolTipProcGain += $"\nArmor: <color=orange>-{(int)(armorMod * 100.0f)}%</color>";
                }
                
                __result += toolTipProcGain;
            }
        }
        
        #region InventoryGrid
        [HarmonyPatch(typeof(InventoryGrid), "CreateItemTooltip"), HarmonyPrefix]
        public static bool InventoryGrid_CreateItemTooltip_Prefix(InventoryGrid __instance, ItemDrop.ItemData item, UITooltip tooltip)
        {
            var name = CommonUtils.Get(item.m_customData, "sh_mod_name", item.m_shared.m_name);
            tooltip.Set(name, item.GetTooltip(), __instance.m_tooltipAnchor);
            return false;
        }
        #endregion
    }
}
