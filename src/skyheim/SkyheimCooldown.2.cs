/*
 * Tracks item cooldowns by the name of the SkyheimItemData object, counts them down on every
 * plugin update and feeds the slot overlays. OnAttackStart gates attacks, and OnAttackTrigger
 * starts a cooldown. Harmony hooks add the overlay to inventory and hotkey elements, write
 * cooldowns above 30 into the player's m_knownTexts only for the duration of Save, and read them
 * back after Load. Create must run before any hook fires, since they all use Instance.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

// ReSharper disable InconsistentNaming
// ReSharper disable UnusedMember.Global

// ReSharper disable once CheckNamespace
namespace skyheim
{
    public class SkyheimCooldown
    {
        /// <summary>
        /// Boxed float, so Update can lower values in place while it enumerates the dictionary;
        /// assigning dictionary entries during that foreach would throw.
        /// </summary>
        public class Cooldown
        {
            public float Value;

            public static implicit operator Cooldown(float f) => new Cooldown { Value = f };
            public static implicit operator float(Cooldown c) => c.Value;

            public override string ToString()
            {
                return Value.ToString();
            }
        }
        
        /// <summary>
        /// Set by Create; the static hooks and the overlays reach the tracker through it.
        /// </summary>
        public static SkyheimCooldown Instance;

        private readonly GameObject _cooldownPrefab;
        /// <summary>
        /// Holds the remaining time per SkyheimItemData object name, so items sharing a name share
        /// one cooldown. Entries stay at 0 once run down and are dropped only when LoadCooldowns
        /// clears the dictionary.
        /// </summary>
        private readonly Dictionary<string, Cooldown> _cooldowns = new Dictionary<string, Cooldown>();

        /// <summary>
        /// Enabled overlay slots, each added at most once.
        /// </summary>
        private readonly List<SkyheimCooldownItem> _updateables = new List<SkyheimCooldownItem>();

        private const string COOLDOWN_PREFIX = "sh_";

        public static void Create(Harmony harmony)
        {
            harmony.PatchAll(typeof(SkyheimCooldown));
            Instance = new SkyheimCooldown();
        }

        public SkyheimCooldown()
        {
            this._cooldownPrefab = AssetManager.GetGameObject("item_cooldown");
            // From here on, Update runs on every plugin update, even before any cooldown is set.
            SkyheimPlugin.Instance.OnUpdate += Update;
        }

        public void SetCooldown(string id, float duration)
        {
            // Overwrites any remaining time, so a new trigger restarts the full duration.
            this._cooldowns[id] = duration;
        }

        public float GetCooldown(string id)
        {
            // An unknown id counts as 0, which means ready.
            return !this._cooldowns.TryGetValue(id, out var value) ? 0.0f : value.Value;
        }

        public bool OnAttackStart(ItemDrop.ItemData weapon)
        {
            var itemData = CommonUtils.GetItemComponent<SkyheimItemData>(weapon);
            // Allows the attack when the weapon has no SkyheimItemData, no cooldown configured, or
            // a cooldown that has run down to 0.
            return itemData == null  || itemData.Cooldown <= 0.0f || this.GetCooldown(itemData.name) <= 0.0f;
        }

        public void OnAttackTrigger(SkyheimItemData itemData)
        {
            if (itemData != null && itemData.Cooldown > 0.0f)
            {
                this.SetCooldown(itemData.name, itemData.Cooldown);
            }
        }

        public void RegisterUpdateable(SkyheimCooldownItem item)
        {
            if (!this._updateables.Contains(item))
            {
                this._updateables.Add(item);
            }
        }

        public void UnregisterUpdateable(SkyheimCooldownItem item)
        {
            this._updateables.Remove(item);
        }

        public void Update(float dt)
        {
            foreach (var cd in this._cooldowns)
            {
                // Clamped so a finished cooldown stays at 0 instead of going negative.
                cd.Value.Value = Mathf.Max(0f, cd.Value - dt);
            }

            if (Player.m_localPlayer != null)
            {
                var playerInventory = Player.m_localPlayer.GetInventory();
                foreach (var item in this._updateables)
                {
                    // Each overlay reads the inventory item at its own location; hotkey bar slots
                    // use row 0.
                    var itemData = CommonUtils.GetItemComponent<SkyheimItemData>(playerInventory.GetItemAt(item.Location.x, item.Location.y));
                    if (itemData != null && itemData.Cooldown > 0.0f)
                    {
                        var cool = this.GetCooldown(itemData.name);
                        // Fill is the remaining time over the full duration: 15 left of 60 gives
                        // 0.25.
                        item.SetCooldown(cool, cool / itemData.Cooldown);
                    }
                    else
                    {
                        item.SetCooldown(0.0f, 0.0f);
                    }
                }
            }
        }

        public List<string> SaveCooldowns(Dictionary<string, string> data)
        {
            var keysToRemove = new List<string>();

            foreach (var kvp in this._cooldowns)
            {
                // Each kept cooldown is written as "sh_" plus the id, with its value as text; the
                // returned keys let the Save postfix delete these entries again.
                if (kvp.Value > 30.0f) // don't save small cds
                {
                    var key = COOLDOWN_PREFIX + kvp.Key;
                    data[key] = kvp.Value.ToString();
                    keysToRemove.Add(key);
                }
            }

            return keysToRemove;
        }

        public void LoadCooldowns(Dictionary<string, string> data)
        {
            // Clearing first drops the cooldowns held before, so only the loaded player's saved
            // ones remain.
            this._cooldowns.Clear();

            var keysToRemove = new List<string>();

            foreach (var kvp in data)
            {
                if (kvp.Key.StartsWith(COOLDOWN_PREFIX))
                {
                    // Key "sh_X" becomes id "X".
                    var key = kvp.Key.Substring(COOLDOWN_PREFIX.Length);
                    this._cooldowns[key] = float.Parse(kvp.Value);
                    keysToRemove.Add(kvp.Key);
                }
            }

            // Removed after the loop because the dictionary cannot change while it is enumerated;
            // this keeps the sh_ entries out of m_knownTexts during play.
            foreach (var key in keysToRemove)
            {
                data.Remove(key);
            }
        }

        #region Hooks
        [HarmonyPatch(typeof(InventoryGui), "Awake"), HarmonyPostfix]
        public static void InventoryGui_Awake_Postfix(InventoryGui __instance)
        {
            // Copies the grid's element prefab, adds the overlay to the copy and makes the copy
            // the prefab, so every slot the grid creates from then on carries a
            // SkyheimCooldownItem.
            var invgrid = __instance.m_player.GetComponentInChildren<InventoryGrid>();
            var element = GameObject.Instantiate(invgrid.m_elementPrefab);            
            element.GetComponent<UITooltip>().m_text = string.Empty; // disable regular tooltip

            GameObject.Instantiate(Instance._cooldownPrefab, element.transform);
            invgrid.m_elementPrefab = element;
        }

        [HarmonyPatch(typeof(Hud), "Awake"), HarmonyPostfix]
        public static void Hud_Awake_Postfix(Hud __instance)
        {
            var hotkeybar = __instance.transform.GetComponentInChildren<HotkeyBar>();
            // Same wrapping for hotkey bar elements; their tooltip is left in place.
            var element = GameObject.Instantiate(hotkeybar.m_elementPrefab);

            GameObject.Instantiate(Instance._cooldownPrefab, element.transform);
            hotkeybar.m_elementPrefab = element;
        }

        [HarmonyPatch(typeof(Player), "Save"), HarmonyPrefix]
        public static void Player_Save_Prefix(Player __instance, out List<string> __state)
        {
            // Harmony passes these keys through __state to the postfix, which removes them once
            // the save is written.
            __state = Instance.SaveCooldowns(__instance.m_knownTexts);
        }

        [HarmonyPatch(typeof(Player), "Save"), HarmonyPostfix]
        public static void Player_Save_Postfix(Player __instance, List<string> __state)
        {
            foreach (var key in __state)
            {
                __instance.m_knownTexts.Remove(key);
            }
        }

        [HarmonyPatch(typeof(Player), nameof(Player.Load)), HarmonyPostfix]
        public static void Player_Load_Postfix(Player __instance)
        {
            Instance.LoadCooldowns(__instance.m_knownTexts);
        }
        #endregion
    }
}
