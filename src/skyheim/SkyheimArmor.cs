/*
 * Harmony patches that apply per-item modifiers stored in an item's custom data. Eitr max and
 * regen bonuses are summed over the chest, helmet and leg items; armor can be cut by a fraction; a
 * replacement display name is used in hover text and tooltips; and extra tooltip lines describe
 * the modifiers. Create must be given a Harmony instance to apply them. Values are read through
 * CommonUtils.Get with a default, so items without the keys add nothing and keep their name.
 */
using HarmonyLib;
using System.Text;
using UnityEngine;

namespace skyheim
{
    public class SkyheimArmor
    {
        public static void Create(Harmony harmony)
        {
            harmony.PatchAll(typeof(SkyheimArmor));
        }

        [HarmonyPatch(typeof(Player), "SetMaxEitr")]
        [HarmonyPrefix]
        public static bool Player_SetMaxEitr_Prefix(Player __instance, ref float eitr)
        {
            var totalModifier = 0f;

            // Any of the three slots may be empty; a null item adds nothing.
            void AccumulateItem(ItemDrop.ItemData data)
            {
                if (data != null)
                {
                    totalModifier += CommonUtils.Get(data.m_customData, "sh_mod_eitr", 0);
                }
            }

            AccumulateItem(__instance.m_chestItem);
            AccumulateItem(__instance.m_helmetItem);
            AccumulateItem(__instance.m_legItem);

            // The bonus is added before the game's SetMaxEitr runs, and returning true lets it run
            // with the raised value.
            eitr += totalModifier;

            return true;
        }

        [HarmonyPatch(typeof(Player), "GetEquipmentEitrRegenModifier")]
        [HarmonyPostfix]
        public static void Player_GetEquipmentEitrRegenModifier_Postfix(Player __instance, ref float __result)
        {
            var totalModifier = 0f;

            void AccumulateItem(ItemDrop.ItemData data)
            {
                if (data != null)
                {
                    totalModifier += CommonUtils.Get(data.m_customData, "sh_mod_eitr_regen", 0f);
                }
            }

            AccumulateItem(__instance.m_chestItem);
            AccumulateItem(__instance.m_helmetItem);
            AccumulateItem(__instance.m_legItem);

            // The regen bonus is added on top of the value the game already computed.
            __result += totalModifier;
        }

        [HarmonyPatch(typeof(ItemDrop), "GetHoverName")]
        [HarmonyPostfix]
        public static void ItemDrop_GetHoverName_Postfix(ItemDrop __instance, ref string __result)
        {
            if (__instance.m_itemData != null)
            {
                // The custom name replaces the hover name and is localized. Without it, the
                // original result is localized again.
                __result = Localization.instance.Localize(CommonUtils.Get(__instance.m_itemData.m_customData, "sh_mod_name", __result));
            }
        }

        [HarmonyPatch(typeof(ItemDrop), "GetHoverText")]
        [HarmonyPostfix]
        public static void ItemDrop_GetHoverText_Postfix(ItemDrop __instance, ref string __result)
        {
            if (__instance.m_itemData != null)
            {
                var modName = CommonUtils.Get<string>(__instance.m_itemData.m_customData, "sh_mod_name", null);
                if (modName != null)
                {
                    var itemName = Localization.instance.Localize(__instance.m_itemData.m_shared.m_name);
                    // The localized shared name inside the hover text is swapped for the custom
                    // name, and the result is localized again, so a token used as the custom name
                    // is translated too.
                    __result = Localization.instance.Localize(__result.Replace(itemName, modName));
                }
            }
        }

        [HarmonyPatch(typeof(ItemDrop.ItemData), "GetArmor", new[] { typeof(int), typeof(float) })]
        [HarmonyPostfix]
        public static void ItemDrop_GetArmor_Postfix(ItemDrop.ItemData __instance, ref float __result)
        {
            // sh_mod_armor is the fraction of armor taken away. For example, 20 with 0.25 becomes
            // 15. The result is rounded and never below 1. Items without it keep their armor.
            if (!__instance.m_customData.ContainsKey("sh_mod_armor"))
            {
                return;
            }
            float modArmor = CommonUtils.Get(__instance.m_customData, "sh_mod_armor", 0f);
            __result = Mathf.Round(Mathf.Max(1, __result - __result * modArmor));
        }

        [HarmonyPatch(typeof(ItemDrop.ItemData), "GetTooltip", new[] { typeof(int) })]
        [HarmonyPostfix]
        public static void ItemDrop_GetTooltip_Postfix(ItemDrop.ItemData __instance, ref string __result)
        {
            // Extra lines appear only for items with sh_mod_eitr. The regen and armor lines are
            // added only when their values are positive.
            var eitrMod = CommonUtils.Get<string>(__instance.m_customData, "sh_mod_eitr", null);
            if (eitrMod != null)
            {
                var details = new StringBuilder("\n\n");
                details.AppendLine(SkyheimPlugin.L("$sh_armor_eitr_imbued"));
                details.AppendLine(SkyheimPlugin.L("$sh_armor_mod_eitr_max", eitrMod));
                var eitrRegenModifier = CommonUtils.Get<float>(__instance.m_customData, "sh_mod_eitr_regen", 0f);
                if (eitrRegenModifier > 0)
                {
                    // Fractions are shown as whole percents, so 0.25 shows as 25.
                    details.AppendLine(SkyheimPlugin.L("$sh_armor_mod_eitr_regen", (int)(eitrRegenModifier*100f)));
                }
                var armorModifier = CommonUtils.Get<float>(__instance.m_customData, "sh_mod_armor", 0f);
                if (armorModifier > 0)
                {
                    details.AppendLine(SkyheimPlugin.L("$sh_armor_mod_reduced_armor", (int)(armorModifier*100f)));
                }

                // The details start after two newlines, below the game's tooltip.
                __result += details;
            }
        }

        [HarmonyPatch(typeof(InventoryGrid), "CreateItemTooltip")]
        [HarmonyPrefix]
        public static bool InventoryGrid_CreateItemTooltip_Prefix(InventoryGrid __instance, ItemDrop.ItemData item, UITooltip tooltip)
        {
            // Without sh_mod_name, the item's shared name is used as the title.
            var name = CommonUtils.Get(item.m_customData, "sh_mod_name", item.m_shared.m_name);
            tooltip.Set(name, item.GetTooltip(), __instance.m_tooltipAnchor);
            // Returning false skips the game's CreateItemTooltip, so this call alone fills the
            // tooltip.
            return false;
        }
    }
}
