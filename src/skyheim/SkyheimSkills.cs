/*
 * Adds custom skill types to the game's skill system and points asset items at them. Create
 * patches this class, fills the static s_skills table keyed by each enum value's integer, then
 * retargets every asset item's skill type. The postfixes read that table. GetSkillDef adds a
 * missing definition to the player's skill list on first lookup, and IsSkillValid also accepts ids
 * in the table. The cheat prefixes take over console commands whose name matches one of the enum
 * names. Localized display names are added after each player load.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace skyheim
{
    public class SkyheimSkills
    {
        private class SkillInfo
        {
            public string Name;
            public Skills.SkillDef SkillDef;
        }
        
        /// <summary>
        /// Keyed by Convert.ToInt32 of the ESkillType value, which is also the game's SkillType id;
        /// Register overwrites an entry with the same key.
        /// </summary>
        private static readonly Dictionary<int, SkillInfo> s_skills = new Dictionary<int, SkillInfo>();

        public static void Create(Harmony harmony)
        {
            harmony.PatchAll(typeof(SkyheimSkills));

            Register(SkyheimItemData.ESkillType.NatureMagic, "Nature magic", "Nature magic", AssetManager.GetAsset<Sprite>("skill_nature_magic")); 
            Register(SkyheimItemData.ESkillType.HolyMagic, "Holy magic", "Holy magic", AssetManager.GetAsset<Sprite>("skill_holy_magic")); 
            Register(SkyheimItemData.ESkillType.FireMagic, "Fire magic", "Fire magic", AssetManager.GetAsset<Sprite>("skill_fire_magic")); 
            Register(SkyheimItemData.ESkillType.FrostMagic, "Frost magic", "Frost magic", AssetManager.GetAsset<Sprite>("skill_frost_magic")); 

            foreach (var itemData in AssetManager.GetGameObjects<SkyheimItemData>())
            {
                SetSkillType(itemData);
            }
        }

        private static void SetSkillType(SkyheimItemData itemData)
        {
            SetSkillType(itemData.GetComponent<ItemDrop>(), itemData.SkillType);
        }
        
        /// <summary>
        /// The enum's numeric value becomes the game's SkillType. The attack projectile's Aoe gets
        /// the same skill so that area hits use it too; items with no projectile or no Aoe only
        /// change the shared skill type.
        /// </summary>
        private static void SetSkillType<T>(ItemDrop itemDrop, T skillType) where T : System.IConvertible
        {
            int skill = System.Convert.ToInt32(skillType);

            itemDrop.m_itemData.m_shared.m_skillType = (Skills.SkillType)skill;

            var attackProjectile = itemDrop.m_itemData.m_shared.m_attack.m_attackProjectile;
            Aoe aoe = attackProjectile != null ? attackProjectile.GetComponent<Aoe>() : null;
            if (aoe != null)
            {
                aoe.m_skill = (Skills.SkillType)skill;
            }
        }

        private static void Register<T>(T id, string name, string description, Sprite icon, float increaseStep = 1f) where T : System.IConvertible
        {
            int skillInt = System.Convert.ToInt32(id);
            
            s_skills[skillInt] = new SkillInfo()
            {
                Name = name,
                SkillDef = new Skills.SkillDef
                {
                    m_skill = (Skills.SkillType)skillInt,
                    m_increseStep = increaseStep,
                    m_description = description,
                    m_icon = icon
                }
            };
        }

        private static Skills.SkillDef GetSkill(Skills.SkillType type)
        {
            s_skills.TryGetValue((int)type, out var skillInfo);
            return skillInfo?.SkillDef;
        }

        /// <summary>
        /// Compares the lower-cased argument to the lower-cased enum member name, not the display
        /// Name: "NatureMagic" or "naturemagic" match, "Nature magic" does not. Returns null when
        /// nothing matches.
        /// </summary>
        private static Skills.SkillDef GetSkill(string name)
        {
            name = name.ToLower();
            foreach (var skillInfo in s_skills.Values)
            {
                var skill = skillInfo.SkillDef;
                if (((SkyheimItemData.ESkillType)skill.m_skill).ToString().ToLower() == name)
                {
                    return skill;
                }
            }
            
            return null;
        }

        private static void ApplyLocalization()
        {
            foreach (var kv in s_skills)
            {
                // The key is "skill_" followed by the integer id, matching how the game looks up a
                // skill's name by id.
                Localization.instance.AddWord($"skill_{kv.Key}", kv.Value.Name);
            }
        }

        [HarmonyPatch(typeof(Skills), nameof(Skills.GetSkillDef))]
        [HarmonyPostfix]
        protected static void Skills_GetSkillDef_Postfix(Skills __instance, Skills.SkillType type,
            ref Skills.SkillDef __result)
        {
            // Only runs when the game found no definition. Adding it to m_skills means the
            // player's own list holds it afterwards.
            if (__result == null)
            {
                var skillDef = GetSkill(type);
                if (skillDef != null)
                {
                    __instance.m_skills.Add(skillDef);
                    __result = skillDef;
                }
            }
        }

        [HarmonyPatch(typeof(Skills), nameof(Skills.CheatRaiseSkill))]
        [HarmonyPrefix]
        protected static bool Skills_CheatRaiseSkill_Prefix(Skills __instance, string name, float value)
        {
            var skill = GetSkill(name);
            if (skill != null)
            {
                var playerSkill = __instance.GetSkill(skill.m_skill);
                // Clamped to 0–100; e.g. level 95 raised by 10 ends at 100.
                playerSkill.m_level = Mathf.Clamp(playerSkill.m_level + value, 0f, 100f);
                // Rebalancing the other skills only applies when the skill cap is enabled.
                if (__instance.m_useSkillCap)
                {
                    __instance.RebalanceSkills(skill.m_skill);
                }

                string message = string.Format("Skill increased {0}: {1}", playerSkill.m_info.m_skill, (int)playerSkill.m_level);
                __instance.m_player.Message(MessageHud.MessageType.TopLeft, message, 0, playerSkill.m_info.m_icon);
                Console.instance.Print(string.Format("Skill {0} = {1}", name, playerSkill.m_level));
                // Returning false skips the game's own handler, so the skill is not raised twice;
                // names not in the table fall through to it.
                return false;
            }

            return true;
        }

        [HarmonyPatch(typeof(Skills), nameof(Skills.CheatResetSkill))]
        [HarmonyPrefix]
        protected static bool Skills_CheatResetSkill_Prefix(Skills __instance, string name)
        {
            var skill = GetSkill(name);
            if (skill != null)
            {
                __instance.ResetSkill(skill.m_skill);
                Console.instance.Print("Skill " + name + " reset");
                return false;
            }

            return true;
        }

        [HarmonyPatch(typeof(Skills), nameof(Skills.IsSkillValid))]
        [HarmonyPostfix]
        protected static void Skills_IsSkillValid_Postfix(Skills.SkillType type, ref bool __result)
        {
            // Keeps the game's own answer and also accepts any id registered in s_skills.
            __result = __result || s_skills.ContainsKey((int)type);
        }

        [HarmonyPatch(typeof(Player), nameof(Player.Load))]
        [HarmonyPostfix]
        protected static void Player_Load_Postfix()
        {
            // Runs on every player load, so the names are added again each time.
            ApplyLocalization();
        }
    }
}
