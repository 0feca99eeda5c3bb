/*
 * Tracks item cooldowns keyed by the SkyheimItemData object name and shows them on inventory and
 * hotbar slots. Create applies the patches and sets Instance, and the constructor hooks Update to
 * the plugin's OnUpdate. Update counts every cooldown down by dt and refreshes each registered
 * SkyheimCooldownItem from the local player's item in its slot. OnAttackStart refuses an item that
 * is still cooling down, and OnAttackTrigger starts its cooldown. Long cooldowns are stored in the
 * player's m_knownTexts around Player.Save and read back after Load.
 */
using HarmonyLib;
using System.Collections.Generic;
using UnityEngine;

namespace skyheim
{
    public class SkyheimCooldown
    {
        public static SkyheimCooldown Instance;

        private readonly GameObject _cooldownPrefab;
        /// <summary>
        /// Values are Cooldown objects, so Update can change each one in place while enumerating
        /// without writing back to the dictionary.
        /// </summary>
        private readonly Dictionary<string, Cooldown> _cooldowns = new Dictionary<string, Cooldown>();
        private readonly List<SkyheimCooldownItem> _updateables = new List<SkyheimCooldownItem>();

        public static void Create(Harmony harmony)
        {
            harmony.PatchAll(typeof(SkyheimCooldown));
            Instance = new SkyheimCooldown();
        }

        public SkyheimCooldown()
        {
            _cooldownPrefab = AssetManager.GetGameObject("item_cooldown");
            SkyheimPlugin.Instance.OnUpdate += Update;
        }

        public void SetCooldown(string id, float duration)
        {
            // The float is wrapped in a new Cooldown, replacing any time left.
            _cooldowns[id] = duration;
        }

        public float GetCooldown(string id)
        {
            // Unknown ids count as 0, which means ready.
            return _cooldowns.TryGetValue(id, out var cooldown) ? cooldown : 0;
        }

        public bool OnAttackStart(ItemDrop.ItemData weapon)
        {
            var itemData = CommonUtils.GetItemComponent<SkyheimItemData>(weapon);
            // Only items with SkyheimItemData and a positive Cooldown are gated, keyed by that
            // component's object name.
            if (itemData != null && itemData.Cooldown > 0 && GetCooldown(itemData.name) > 0)
            {
                return false;
            }

            return true;
        }

        public void OnAttackTrigger(SkyheimItemData itemData)
        {
            if (itemData != null && itemData.Cooldown > 0)
            {
                SetCooldown(itemData.name, itemData.Cooldown);
            }
        }

        public void RegisterUpdateable(SkyheimCooldownItem item)
        {
            if (!_updateables.Contains(item))
            {
                _updateables.Add(item);
            }
        }

        public void UnregisterUpdateable(SkyheimCooldownItem item)
        {
            _updateables.Remove(item);
        }

        public void Update(float dt)
        {
            foreach (var kvp in _cooldowns)
            {
                // Time is clamped at 0; entries are never removed, so finished cooldowns stay at
                // 0.
                kvp.Value.Value = Mathf.Max(0, kvp.Value - dt);
            }

            if (Player.m_localPlayer != null)
            {
                var inventory = Player.m_localPlayer.GetInventory();
                foreach (var item in _updateables)
                {
                    var slotItem = inventory.GetItemAt(item.Location.x, item.Location.y);
                    var itemData = CommonUtils.GetItemComponent<SkyheimItemData>(slotItem);
                    if (itemData != null && itemData.Cooldown > 0)
                    {
                        var duration = GetCooldown(itemData.name);
                        // The fill is the fraction remaining; a 10 s cooldown with 4 s left shows
                        // 0.4.
                        item.SetCooldown(duration, duration / itemData.Cooldown);
                    }
                    else
                    {
                        item.SetCooldown(0, 0);
                    }
                }
            }
        }

        public List<string> SaveCooldowns(Dictionary<string, string> data)
        {
            var keysToRemove = new List<string>();
            foreach (var kvp in _cooldowns)
            {
                // Only cooldowns with more than 30 s left are written. LoadCooldowns clears every
                // entry first, so shorter ones do not survive a load.
                if (kvp.Value > 30)
                {
                    var dataKey = COOLDOWN_PREFIX + kvp.Key;
                    data[dataKey] = kvp.Value.ToString();
                    // The written keys are returned so that the Save postfix can take them back
                    // out of m_knownTexts once saving is done.
                    keysToRemove.Add(dataKey);
                }
            }

            return keysToRemove;
        }

        private const string COOLDOWN_PREFIX = "sh_";

        public void LoadCooldowns(Dictionary<string, string> data)
        {
            // Cooldowns from before are dropped, so only the loaded player's saved ones remain.
            _cooldowns.Clear();
            var keysToRemove = new List<string>();
            foreach (var row in data)
            {
                if (row.Key.StartsWith(COOLDOWN_PREFIX))
                {
                    var id = row.Key.Substring(COOLDOWN_PREFIX.Length);
                    _cooldowns[id] = float.Parse(row.Value);
                    keysToRemove.Add(row.Key);
                }
            }

            // Keys are removed after the loop, because removing them from the dictionary while
            // enumerating it would throw.
            foreach (var key in keysToRemove)
            {
                data.Remove(key);
            }
        }

        [HarmonyPatch(typeof(InventoryGui), "Awake")]
        [HarmonyPostfix]
        public static void InventoryGui_Awake_Postfix(InventoryGui __instance)
        {
            // The element prefab is replaced with a copy that carries the cooldown overlay, so
            // slots built from it afterwards get the overlay too. The copy's tooltip text is
            // cleared.
            var inventoryGrid = __instance.m_player.GetComponentInChildren<InventoryGrid>();
            var newElement = Object.Instantiate(inventoryGrid.m_elementPrefab);
            var tooltip = newElement.GetComponent<UITooltip>();
            tooltip.m_text = string.Empty;
            var prefab = Instance._cooldownPrefab;
            Object.Instantiate(prefab, newElement.transform);
            inventoryGrid.m_elementPrefab = newElement;
        }

        [HarmonyPatch(typeof(Hud), "Awake")]
        [HarmonyPostfix]
        public static void Hud_Awake_Postfix(Hud __instance)
        {
            // Same prefab swap as for the inventory grid, applied to the hotbar.
            var hotBar = __instance.transform.GetComponentInChildren<HotkeyBar>();
            var newElement = Object.Instantiate(hotBar.m_elementPrefab);
            var prefab = Instance._cooldownPrefab;
            Object.Instantiate(prefab, newElement.transform);
            hotBar.m_elementPrefab = newElement;
        }

        public class Cooldown
        {
            public float Value;

            public static implicit operator Cooldown(float f)
            {
                return new Cooldown { Value = f };
            }

            public static implicit operator float(Cooldown c)
            {
                return c.Value;
            }

            public override string ToString()
            {
                return Value.ToString();
            }
        }

        [HarmonyPatch(typeof(Player), "Save")]
        [HarmonyPrefix]
        public static void Player_Save_Prefix(Player __instance, out List<string> __state)
        {
            // Harmony passes __state from this prefix to the postfix of the same Save call.
            __state = Instance.SaveCooldowns(__instance.m_knownTexts);
        }

        [HarmonyPatch(typeof(Player), "Save")]
        [HarmonyPostfix]
        public static void Player_Save_Postfix(Player __instance, List<string> __state)
        {
            foreach (var key in __state)
            {
                __instance.m_knownTexts.Remove(key);
            }
        }

        [HarmonyPatch(typeof(Player), "Load")]
        [HarmonyPostfix]
        public static void Player_Load_Postfix(Player __instance)
        {
            // The loaded entries are removed from m_knownTexts, so only their values in _cooldowns
            // remain.
            Instance.LoadCooldowns(__instance.m_knownTexts);
        }
    }
}
