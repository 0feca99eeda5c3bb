/*
 * Acts as the plugin entry point: it installs Harmony patches on the game's combat, status-effect,
 * HUD and crafting code and starts the plugin's helper systems. Awake stores the static Instance,
 * applies every patch declared in this class, and then creates the asset manager and the skill,
 * cooldown, armor and altar-panel helpers, passing each the same Harmony object. The attack
 * patches act only for the local player. They first let SkyheimCooldown block an attack, then pass
 * each stage (start, trigger, projectile burst, update, stop) to a SkyheimAttack component on the
 * weapon. The status-effect patches look up three rune effects by stable hashes of their names,
 * declared at the bottom, and word translations are loaded from a JSON file each time a player
 * loads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using HarmonyLib;
using SimpleJSON;
using UnityEngine;

namespace skyheim
{
    /// <summary>
    /// Per-frame callback signature; the argument is the elapsed frame time in seconds.
    /// </summary>
    public delegate void UpdateEvent(float dt);

    [BepInPlugin("skyheim", "Skyheim", "1.4.1")]
    public partial class SkyheimPlugin : BaseUnityPlugin
    {
        public static SkyheimPlugin Instance;
        private Harmony _harmony;

#pragma warning disable 0067
        /// <summary>
        /// Raised once per frame by Update with Time.deltaTime, for any subscribers.
        /// </summary>
        public event UpdateEvent OnUpdate;
#pragma warning restore 0067

        /// <summary>
        /// Each value is formatted through "{0}", so a null value becomes an empty string and any
        /// other value uses its ToString, before being substituted into the localized text.
        /// </summary>
        public static string L(string key, params object[] values)
        {
            string[] strings = (from x in values select string.Format("{0}", x)).ToArray();
            return Localization.instance.Localize(key, strings);
        }
        public static string L(string key)
        {
            return Localization.instance.Localize(key);
        }

        protected void Awake()
        {
            Instance = this;

            // Only patches whose attributes sit on this class are applied here, and the Harmony
            // object returned is what OnDestroy later unpatches by Id.
            _harmony = Harmony.CreateAndPatchAll(typeof(SkyheimPlugin), null);

            AssetManager.Create(_harmony, "skyheim");
            // When a scene awakes, the drop modifiers are applied again through OnSceneAwake.
            AssetManager.OnSceneAwake = OnSceneAwake;

            SkyheimSkills.Create(_harmony);
            SkyheimCooldown.Create(_harmony);
            SkyheimArmor.Create(_harmony);
            SkyheimAltarPanel.Bind(_harmony);
        }

        protected void Update()
        {
            OnUpdate?.Invoke(Time.deltaTime);
        }

        protected void OnDestroy()
        {
            // Removes every patch made through this Harmony instance's Id, which includes any
            // patches the helper classes made with the object they were given.
            _harmony?.UnpatchAll(_harmony.Id);
        }

        private void OnSceneAwake(ZNetScene scene)
        {
            ApplyDropModifiers();
        }

        private static string GetAssemblyDirectory()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        private void ApplyDropModifiers()
        {
            // Every registered DropModifier asset is applied, in the order GetAssets returns them.
            var modifiers = AssetManager.GetAssets<DropModifier>();
            foreach (var m in modifiers)
            {
                m.Apply();
            }
        }

        private static void ApplyLocalization()
        {
            try
            {
                // The translation file must sit in the same folder as the plugin assembly.
                StreamReader r = new(Path.Combine(GetAssemblyDirectory(), "skyheim.json"));
                var jsonString = r.ReadToEnd();
                r.Close();
                JSONNode jn = JSON.Parse(jsonString);

                string selectedLanguage = Localization.instance.GetSelectedLanguage();
                // The section for the selected language is used if it exists; otherwise the
                // "English" section is used. Any exception, such as a missing file or bad JSON, is
                // swallowed and leaves the game's words unchanged.
                foreach (KeyValuePair<string, JSONNode> local_word in jn.GetValueOrDefault(selectedLanguage, null) ?? jn["English"])
                {
                    Localization.instance.AddWord(local_word.Key, (string)local_word.Value);
                }
            }
            catch (Exception)
            {
            }
        }

        [HarmonyPatch(typeof(SE_Wet), "UpdateStatusEffect")]
        [HarmonyPostfix]
        public static void SE_Wet_UpdateStatusEffect_Postfix(SE_Wet __instance, float dt)
        {
            if (__instance.m_character.m_seman.HaveStatusEffect(_statusEffectWarmth))
            {
                // While Warmth is active, ten extra seconds are added to the wet effect's elapsed
                // time for every second of frame time; for example, dt 0.02 adds 0.2 more.
                __instance.m_time += dt * 10f;
            }
        }

        [HarmonyPatch(typeof(EnvMan), "CalculateWet")]
        [HarmonyPostfix]
        public static void EnvMan_CalculateWet_Postfix(ref bool __result)
        {
            // Weather wetness is worked out per client, so the check uses only the local player's
            // effects.
            if (Player.m_localPlayer != null && Player.m_localPlayer.m_seman.HaveStatusEffect(_statusEffectWarmth))
            {
                __result = false;
            }
        }

        [HarmonyPatch(typeof(Character), "RPC_Damage")]
        [HarmonyPrefix]
        public static void Character_RPC_Damage_Prefix(Character __instance, HitData hit)
        {
            // Before the game handles the hit, this removes any copy of the carried effect the
            // target already has. A hash of 0 means the hit carries no effect.
            if (hit.m_statusEffectHash != 0)
            {
                __instance.m_seman.RemoveStatusEffect(hit.m_statusEffectHash, true);
            }
        }

        [HarmonyPatch(typeof(Player), "GetBodyArmor")]
        [HarmonyPostfix]
        public static void Player_GetBodyArmor_Postfix(Player __instance, ref float __result)
        {
            var se = __instance.m_seman.GetStatusEffect(_statusEffectBarkskin);
            if (se != null)
            {
                // The cast guards against an effect of another class stored under the same hash;
                // only SE_Barkskin supplies ArmorModifier.
                var seBarkskin = se as SE_Barkskin;
                if (seBarkskin != null)
                {
                    __result += seBarkskin.ArmorModifier;
                }
            }
        }

        [HarmonyPatch(typeof(Player), "GetMaxStamina")]
        [HarmonyPostfix]
        public static void Player_GetMaxStamina_Postfix(Player __instance, ref float __result)
        {
            var se = __instance.m_seman.GetStatusEffect(_statusEffectBarkskin);
            if (se != null)
            {
                var seBarkskin = se as SE_Barkskin;
                if (seBarkskin != null)
                {
                    // The stamina value the game computed is passed through Barkskin, which
                    // returns the replacement maximum.
                    __result = seBarkskin.ModifyMaxStamina(__result);
                }
            }
        }

        [HarmonyPatch(typeof(HitData), "SetAttacker")]
        [HarmonyPostfix]
        public static void HitData_SetAttacker_Postfix(HitData __instance, Character attacker)
        {
            if (attacker && attacker.IsPlayer())
            {
                var weaponPrefab = ((Player)attacker).GetCurrentWeapon().m_dropPrefab;
                if (weaponPrefab != null)
                {
                    // A weapon whose drop prefab has SkyheimItemData marked Beneficial leaves its
                    // hits without an attacker, so they are not credited to the player.
                    var itemData = weaponPrefab.GetComponent<SkyheimItemData>();
                    if (itemData != null && itemData.Beneficial)
                    {
                        // item is beneficial - do not link attack source to attacker
                        __instance.m_attacker = ZDOID.None;
                    }
                }
            }
        }

        [HarmonyPatch(typeof(Player), "Load")]
        [HarmonyPostfix]
        public static void Player_Load_Postfix()
        {
            // Translations are reapplied on every player load, when the selected language is
            // known.
            ApplyLocalization();
        }

        [HarmonyPatch(typeof(Attack), "Start")]
        [HarmonyPrefix]
        public static bool Attack_Start_Prefix(Attack __instance, Humanoid character, ItemDrop.ItemData weapon, ZSyncAnimation zanim)
        {
            // Returning true runs the original Start, and false cancels it; attacks by other
            // characters always pass through untouched.
            if (character != Player.m_localPlayer)
            {
                return true;
            }
            // Assigned before the hooks run, so a SkyheimAttack called before the original Start
            // already has the animator.
            __instance.m_zanim = zanim;
            // God mode skips the cooldown check entirely.
            if (!character.InGodMode())
            {
                if (!SkyheimCooldown.Instance.OnAttackStart(weapon))
                {
                    return false;
                }
            }

            // The weapon's SkyheimAttack component can also veto the attack.
            var comp = CommonUtils.GetItemComponent<SkyheimAttack>(weapon);
            if (comp && !comp.OnAttackStart(__instance, Player.m_localPlayer, weapon))
            {
                return false;
            }
            return true;
        }

        [HarmonyPatch(typeof(Attack), "HaveAmmo")]
        [HarmonyPostfix]
        public static void Attack_HaveAmmo_Postfix(Humanoid character, ItemDrop.ItemData weapon, ref bool __result)
        {
            // Cooldown is checked here only when the game would report ammo, so a weapon still
            // cooling down is treated as having no ammo.
            if (!__result || character != Player.m_localPlayer)
            {
                return;
            }
            if (!character.InGodMode())
            {
                if (!SkyheimCooldown.Instance.OnAttackStart(weapon))
                {
                    __result = false;
                }
            }
        }

        [HarmonyPatch(typeof(Attack), "Start")]
        [HarmonyPostfix]
        public static void Attack_Start_Postfix(Attack __instance, ref bool __result)
        {
            if (__instance.m_character != Player.m_localPlayer)
            {
                return;
            }
            // OnAttackStarted fires only when Start really began the attack, whether it was
            // refused by a prefix or by the game.
            if (__result)
            {
                var comp = CommonUtils.GetItemComponent<SkyheimAttack>(__instance.m_weapon);
                // The cast to object skips Unity's overloaded null check, so a component object
                // that still exists passes even if it has been destroyed.
                if ((object)comp != null)
                {
                    comp.OnAttackStarted(Player.m_localPlayer, __instance);
                }
            }
        }

        [HarmonyPatch(typeof(Attack), "OnAttackTrigger")]
        [HarmonyPrefix]
        public static bool Attack_OnAttackTrigger_Prefix(Attack __instance)
        {
            if (__instance.m_character != Player.m_localPlayer)
            {
                return true;
            }
            var itemInfo = CommonUtils.GetItemComponent<SkyheimItemData>(__instance.m_weapon);
            if ((object)itemInfo != null)
            {
                // Cooldown starts when the attack triggers, using the weapon's item data, whether
                // or not the component later cancels the trigger.
                SkyheimCooldown.Instance.OnAttackTrigger(itemInfo);
            }
            var comp = CommonUtils.GetItemComponent<SkyheimAttack>(__instance.m_weapon);
            if (comp && !comp.OnAttackTrigger(Player.m_localPlayer, __instance))
            {
                // Stop is called so a cancelled trigger ends the attack instead of leaving it
                // running, and the original trigger is skipped.
                __instance.Stop();
                return false;
            }
            return true;
        }

        [HarmonyPatch(typeof(Attack), "FireProjectileBurst")]
        [HarmonyPrefix]
        public static bool Attack_FireProjectileBurst_Prefix(Attack __instance)
        {
            if (__instance.m_character != Player.m_localPlayer)
            {
                return true;
            }
            var comp = CommonUtils.GetItemComponent<SkyheimAttack>(__instance.m_weapon);
            if (comp != null && !comp.OnFiringProjectileBurst(Player.m_localPlayer, __instance))
            {
                // cancel firing projectile
                return false;
            }
            return true;
        }

        [HarmonyPatch(typeof(Attack), "FireProjectileBurst")]
        [HarmonyPostfix]
        public static void Attack_FireProjectileBurst_Postfix(Attack __instance)
        {
            // m_lastProjectile being null means the burst produced no projectile to report.
            if (__instance.m_character != Player.m_localPlayer || __instance.m_weapon.m_lastProjectile == null)
            {
                return;
            }
            var comp = CommonUtils.GetItemComponent<SkyheimAttack>(__instance.m_weapon);
            if (comp != null)
            {
                // Passed as found, so it is null if the projectile object has no IProjectile
                // component.
                var proj = __instance.m_weapon.m_lastProjectile.GetComponent<IProjectile>();
                comp.OnProjectileFired(Player.m_localPlayer, __instance, proj);
            }
        }

        [HarmonyPatch(typeof(Attack), "Stop")]
        [HarmonyPostfix]
        public static void Attack_Stop_Postfix(Attack __instance)
        {
            if (__instance.m_character == Player.m_localPlayer)
            {
                var comp = CommonUtils.GetItemComponent<SkyheimAttack>(__instance.m_weapon);
                if (comp != null)
                {
                    comp.OnAttackStop(Player.m_localPlayer, __instance);
                }
            }
        }

        [HarmonyPatch(typeof(Attack), "Update")]
        [HarmonyPostfix]
        public static void Attack_Update_Postfix(Attack __instance, float dt)
        {
            if (__instance.m_character == Player.m_localPlayer)
            {
                var comp = CommonUtils.GetItemComponent<SkyheimAttack>(__instance.m_weapon);
                if (comp != null)
                {
                    comp.OnAttackUpdate(Player.m_localPlayer, __instance, dt);
                }
            }
        }

        [HarmonyPatch(typeof(Hud), "Update")]
        [HarmonyPostfix]
        public static void Hud_Update_Postfix()
        {
            if (Player.m_localPlayer != null)
            {
                ItemDrop.ItemData weapon = Player.m_localPlayer.GetCurrentWeapon();
                if (weapon != null)
                {
                    if (weapon.m_dropPrefab != null)
                    {
                        SkyheimItemData data = weapon.m_dropPrefab.GetComponent<SkyheimItemData>();
                        if (data && data.ManaDrain > 0)
                        {
                            // ManaDrain is a rate per second, scaled by frame time. For example, a
                            // drain of 2 at 60 fps removes about 0.033 eitr per frame.
                            Player.m_localPlayer.m_eitr -= data.ManaDrain * Time.deltaTime;
                            if (Player.m_localPlayer.m_eitr <= 0f)
                            {
                                // Once eitr reaches zero or less, the draining weapon is
                                // unequipped.
                                Player.m_localPlayer.UnequipItem(weapon, true);
                            }
                        }
                    }
                }
            }
        }
        [HarmonyPatch(typeof(CraftingStation), "GetLevel")]
        [HarmonyPostfix]
        public static void CraftingStation_GetLevel_Postfix(CraftingStation __instance, ref int __result)
        {
            // Any crafting station carrying a SkyheimAltar always reports level 5, whatever its
            // real upgrades.
            if (__instance.TryGetComponent<SkyheimAltar>(out _))
            {
                __result = 5;
            }
        }
        [HarmonyPatch(typeof(Character), "Damage")]
        [HarmonyPostfix]
        public static void Character_Damage_Postfix(Character __instance, HitData hit)
        {
            // Stops for hits on objects without a valid network view, and for hits not made by the
            // local player.
            if (!__instance.m_nview.IsValid())
            {
                return;
            }
            if (hit.GetAttacker() != Player.m_localPlayer)
            {
                return;
            }
            var attackerEffects = hit.GetAttacker().GetSEMan();
            // Windfury reacts to each hit the local player deals while the effect is active.
            if (attackerEffects.HaveStatusEffect(_statusEffectWindfury))
            {
                (attackerEffects.GetStatusEffect(_statusEffectWindfury) as SE_Windfury).OnDamageDealt(__instance, hit);
            }
        }

        /// <summary>
        /// Stable hashes of the effect names stay the same across sessions and machines, which
        /// matches how the SEMan lookups above identify effects.
        /// </summary>
        private static readonly int _statusEffectBarkskin = "se_rune_barkskin".GetStableHashCode();
        private static readonly int _statusEffectWarmth = "se_rune_warmth".GetStableHashCode();
        private static readonly int _statusEffectWindfury = "se_rune_windfury".GetStableHashCode();
    }
}
