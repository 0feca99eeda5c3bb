using BepInEx;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Events;

namespace skyheim
{
    /// <summary>
    /// Plugin entry point: wires every Harmony patch in this assembly and forwards Unity's
    /// per-frame update to subscribers of OnUpdate.
    /// </summary>
    [BepInPlugin("skyheim", "Skyheim", "1.3.4")]
    public class SkyheimPlugin : BaseUnityPlugin
    {
        public static SkyheimPlugin Instance;
        private Harmony _harmony;

        public event UpdateEvent OnUpdate;

        protected void Awake()
        {
            // Set before any subsystem is created so their Create calls can already reach the
            // plugin through Instance.
            Instance = this;

            // Patches only the static hooks declared in this class; each subsystem below patches
            // its own class with the same Harmony instance.
            _harmony = Harmony.CreateAndPatchAll(typeof(SkyheimPlugin));
            AssetManager.Create(_harmony, "skyheim");
            // Drop modifiers need the scene's prefabs, so they are applied on scene awake rather
            // than here.
            AssetManager.OnSceneAwake = OnSceneAwake;
            
            // Assets must be loaded first, since skill registration looks up icons and item
            // prefabs through AssetManager.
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
            // Removes every patch made through this Harmony instance, including those applied by
            // the subsystems.
            _harmony?.UnpatchAll(_harmony.Id);
        }

        private void ApplyDropModifiers()
        {
            foreach (var mod in AssetManager.GetAssets<DropModifier>())
                mod.Apply();
        }
        
        #region harmony hooks

        /// <summary>
        /// Keeping character wet will lead to increase for the time bar
        /// </summary>
        [HarmonyPatch(typeof(SE_Wet), nameof(SE_Wet.UpdateStatusEffect)), HarmonyPostfix]
        public static void SE_Wet_UpdateStatusEffect_Postfix(SE_Wet __instance, float dt)
        {
            // Under the warmth rune the wet timer advances eleven times as fast as normal, since
            // the game adds dt and this adds ten more.
            if (__instance.m_character.m_seman.HaveStatusEffect("se_rune_warmth"))
            {
                __instance.m_time += dt * 10f;
            }
        }

        /// <summary>
        /// Resets the status-effect when receiving damage.
        /// </summary>
        [HarmonyPatch(typeof(Character), nameof(Character.RPC_Damage)), HarmonyPrefix]
        public static void Character_RPC_Damage_Prefix(Character __instance, HitData hit)
        {
            // A zero hash means the hit carries no status effect, so there is nothing to remove.
            if (hit.m_statusEffectHash != 0)
            {
                __instance.m_seman.RemoveStatusEffect(hit.m_statusEffectHash, true);
            }
        }

        /// <summary>
        /// Hashed once so the armour and stamina getters, called often, avoid rehashing the name.
        /// </summary>
        private static readonly int _statusEffectBarkskin = "se_rune_barkskin".GetStableHashCode();
        
        [HarmonyPatch(typeof(Player), nameof(Player.GetBodyArmor)), HarmonyPostfix]
        public static void Player_GetBodyArmor_Postfix(Player __instance, ref float __result)
        {
            var se = __instance.m_seman.GetStatusEffect(_statusEffectBarkskin);
            if (se != null)
            {
                // The effect is found by name, so the type check is still needed before reading
                // Barkskin values.
                if (se is SE_Barkskin skin)
                {
                    __result += skin.ArmorModifier;
                }
            }
        }

        [HarmonyPatch(typeof(Player), nameof(Player.GetMaxStamina)), HarmonyPostfix]
        public static void Player_GetMaxStamina_Postfix(Player __instance, ref float __result)
        {
            var se = __instance.m_seman.GetStatusEffect(_statusEffectBarkskin);
            if (se != null)
            {
                if (se is SE_Barkskin skin)
                {
                    __result = skin.ModifyMaxStamina(__result);
                }
            }
        }

        /// <summary>
        /// Make the hit damage not have an attacker (When the weapon is beneficial)
        /// </summary>
        [HarmonyPatch(typeof(HitData), nameof(HitData.SetAttacker)), HarmonyPostfix]
        public static void HitData_SetAttacker_Postfix(HitData __instance, Character attacker)
        {
            // The cast is valid because IsPlayer has been checked; the unity null check on
            // attacker comes first.
            if (attacker && attacker.IsPlayer())
            {
                var weapon = (attacker as Player).GetCurrentWeapon();
                var droppedItem = weapon.m_dropPrefab;

                if (droppedItem != null)
                {
                    var itemData = droppedItem.GetComponent<SkyheimItemData>();

                    // Clearing the attacker means the hit is not credited to the player, so a
                    // beneficial weapon does not count as an attack.
                    if (itemData is { Beneficial: true })
                    {
                        __instance.m_attacker = ZDOID.None;
                    }
                }
            }
        }
        
        public void OnSceneAwake(ZNetScene scene)
        {
            ApplyDropModifiers();
        }
        
        #endregion
        
        /// <summary>
        /// Patch attack start to let the weapon's SkyheimAttack decide on the attack
        /// </summary>
        [HarmonyPatch(typeof(Attack), nameof(Attack.Start)), HarmonyPrefix]
        public static bool Attack_Start_Prefix(Attack __instance, Humanoid character, ItemDrop.ItemData weapon, ZSyncAnimation zanim)
        {
            // must short circuit on creatures or calling them from the main character crashes the game.
            if (character != Player.m_localPlayer)
                return true;
            
            // Assigned before any early return so a cancelled start still leaves the animator set
            // on the attack.
            __instance.m_zanim = zanim;
            
            // do not proceed if cannot attack due to cool-down
            if (!character.InGodMode() && !SkyheimCooldown.Instance.OnAttackStart(weapon))
                return false;
            
            var attackHook = CommonUtils.GetItemComponent<SkyheimAttack>(weapon);
            // Without a SkyheimAttack on the item the game's own start logic runs unchanged.
            return attackHook == null || attackHook.OnAttackStart(__instance, Player.m_localPlayer, weapon);
        }

        /// <summary>
        /// Patch available ammo to respect the weapon cool-down
        /// </summary>
        [HarmonyPatch(typeof(Attack), nameof(Attack.HaveAmmo)), HarmonyPostfix]
        public static void Attack_HaveAmmo_Postfix(Humanoid character, ItemDrop.ItemData weapon, ref bool __result)
        {
            // must short circuit on creatures or calling them from the main character crashes the game.
            if (!__result || character != Player.m_localPlayer)
                return;

            // Also blocks attacks that the game decides only from ammo, so a weapon on cool-down
            // reports no ammo.
            if (!character.InGodMode() && !SkyheimCooldown.Instance.OnAttackStart(weapon))
                __result = false;
        }
        
        /// <summary>
        /// Notify SkyheimAttack that the attack has started
        /// </summary>
        [HarmonyPatch(typeof(Attack), nameof(Attack.Start)), HarmonyPostfix]
        public static void Attack_Start_Postfix(Attack __instance, ref bool __result)
        {
            // must short circuit on creatures or calling them from the main character crashes the game.
            if (__instance.m_character != Player.m_localPlayer)
                return;
            
            // Only notified when the game actually started the attack, so OnAttackStarted never
            // sees a rejected start.
            if (__result)
            {
                var attackHook = CommonUtils.GetItemComponent<SkyheimAttack>(__instance.m_weapon);
                if (attackHook is not null)
                {
                    attackHook.OnAttackStarted(Player.m_localPlayer, __instance);
                }
            }
        }

        /// <summary>
        /// Patch attack trigger to apply the cool-down and let SkyheimAttack cancel the attack
        /// </summary>
        [HarmonyPatch(typeof(Attack), nameof(Attack.OnAttackTrigger)), HarmonyPrefix]
        public static bool Attack_OnAttackTrigger_Prefix(Attack __instance)
        {
            // must short circuit on creatures or calling them from the main character crashes the game.
            if (__instance.m_character != Player.m_localPlayer)
                return true;
            
            var itemData = CommonUtils.GetItemComponent<SkyheimItemData>(__instance.m_weapon);
            if (itemData is not null)
            {
                // The cool-down begins at the trigger, not the start, so an attack cancelled
                // before triggering costs no cool-down.
                SkyheimCooldown.Instance.OnAttackTrigger(itemData);
            }
            
            var attackHook = CommonUtils.GetItemComponent<SkyheimAttack>(__instance.m_weapon);
            if (attackHook && !attackHook.OnAttackTrigger(Player.m_localPlayer, __instance))
            {
                // Stopping here lets Attack_Stop_Postfix run the hook's clean-up as for any other
                // stopped attack.
                __instance.Stop();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Patch projectile burst to let SkyheimAttack decide on firing
        /// </summary>
        [HarmonyPatch(typeof(Attack), nameof(Attack.FireProjectileBurst)), HarmonyPrefix]
        public static bool Attack_FireProjectileBurst_Prefix(Attack __instance)
        {
            // must short circuit on creatures or calling them from the main character crashes the game.
            if (__instance.m_character != Player.m_localPlayer)
                return true;

            var attackHook = CommonUtils.GetItemComponent<SkyheimAttack>(__instance.m_weapon);
            return attackHook == null || attackHook.OnFiringProjectileBurst(Player.m_localPlayer, __instance);
        }

        /// <summary>
        /// Notify SkyheimAttack about the fired projectile
        /// </summary>
        [HarmonyPatch(typeof(Attack), nameof(Attack.FireProjectileBurst)), HarmonyPostfix]
        public static void Attack_FireProjectileBurst_Postfix(Attack __instance)
        {
            // must short circuit on creatures or calling them from the main character crashes the game.
            if (__instance.m_character != Player.m_localPlayer || __instance.m_weapon.m_lastProjectile == null)
                return;

            var skyheimAttack = CommonUtils.GetItemComponent<SkyheimAttack>(__instance.m_weapon);
            if (skyheimAttack != null)
            {
                // The projectile may lack an IProjectile component, in which case the hook
                // receives null.
                var projectile = __instance.m_weapon.m_lastProjectile.GetComponent<IProjectile>();
                skyheimAttack.OnProjectileFired(Player.m_localPlayer, __instance, projectile);
            }
        }
        
        /// <summary>
        /// Detect stopped attack to clean things around
        /// </summary>
        [HarmonyPatch(typeof(Attack), nameof(Attack.Stop)), HarmonyPostfix]
        public static void Attack_Stop_Postfix(Attack __instance)
        {
            // must short circuit on creatures or calling them from the main character crashes the game.
            if (__instance.m_character == Player.m_localPlayer)
            {
                var skyheimAttack = CommonUtils.GetItemComponent<SkyheimAttack>(__instance.m_weapon);
                if (skyheimAttack != null)
                {
                    skyheimAttack.OnAttackStop(Player.m_localPlayer, __instance);
                }
            }
        }

        /// <summary>
        /// Provide custom implementation for the update-function
        /// </summary>
        [HarmonyPatch(typeof(Attack), nameof(Attack.Update)), HarmonyPostfix]
        public static void Attack_Update_Postfix(Attack __instance, float dt)
        {
            // must short circuit on creatures or calling them from the main character crashes the game.
            if (__instance.m_character == Player.m_localPlayer)
            {
                var skyheimAttack = CommonUtils.GetItemComponent<SkyheimAttack>(__instance.m_weapon);
                if (skyheimAttack != null)
                {
                    skyheimAttack.OnAttackUpdate(Player.m_localPlayer, __instance, dt);
                }
            }
        }

        [HarmonyPatch(typeof(Hud), nameof(Hud.Update)), HarmonyPostfix]
        public static void Hud_Update_Postfix()
        {
            if (Player.m_localPlayer != null)
            {
                var itemInUse = Player.m_localPlayer.GetCurrentWeapon();
                if (itemInUse != null &&
                    itemInUse.m_dropPrefab != null)
                {
                    var itemData = itemInUse.m_dropPrefab.GetComponent<SkyheimItemData>();
                    // Drain scales with frame time, so ManaDrain is eitr per second; for example a
                    // drain of 5 at 60 fps takes about 0.083 each frame.
                    if (itemData && itemData.ManaDrain > 0)
                    {
                        Player.m_localPlayer.m_eitr -= itemData.ManaDrain * Time.deltaTime;
                        if (Player.m_localPlayer.m_eitr <= 0)
                        {
                            // Eitr running out forces the weapon off, so mana-draining items
                            // cannot be held at zero.
                            Player.m_localPlayer.UnequipItem(itemInUse, true);
                        }
                    }
                }
            }
        }

        [HarmonyPatch(typeof(CraftingStation), nameof(CraftingStation.GetLevel)), HarmonyPostfix]
        public static void CraftingStation_GetLevel_Postfix(CraftingStation __instance, ref int __result)
        {
            if (__instance.TryGetComponent<SkyheimAltar>(out _))
            {
                // Any station carrying a SkyheimAltar always reports level 5, whatever upgrades
                // are around it.
                __result = 5;
            }
        }
    }
}
