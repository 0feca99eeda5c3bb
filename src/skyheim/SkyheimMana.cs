/*
 * Tracks the local player's mana on the HUD. A Harmony postfix on Hud.Awake adds a mana panel, and
 * a postfix on Hud.Update calls UpdateMana every frame. UpdateMana drains mana while the held
 * weapon has a positive ManaDrain, then regenerates and clamps it before refreshing the bar.
 * HasMana and ConsumeMana let callers check and spend per-use costs. Create sets Instance, which
 * both postfixes read.
 */
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace skyheim
{
    public class SkyheimMana
    {
        public static SkyheimMana Instance { get; private set;}
        private ManaBar _manaBar;
        
        private float _currentMana = 100f;
        private readonly float _maxMana = 100f;
        private readonly float _manaRegen = 3f;

        public static void Create(Harmony harmony)
        {
            harmony.PatchAll(typeof(SkyheimMana));
            Instance = new SkyheimMana();
        }

        public void UpdateMana(Hud hud)
        {
            if (Player.m_localPlayer != null)
            {
                ItemDrop.ItemData currentWeapon = Player.m_localPlayer.GetCurrentWeapon();
                if (currentWeapon != null && currentWeapon.m_dropPrefab != null)
                {
                    SkyheimItemData itemData = currentWeapon.m_dropPrefab.GetComponent<SkyheimItemData>();
                    if (itemData && itemData.ManaDrain > 0.0f)
                    {
                        // Drain scales with frame time. For example, a ManaDrain of 10 over 0.5
                        // seconds removes 5.
                        _currentMana -= itemData.ManaDrain * Time.deltaTime;
                        if (_currentMana <= 0.0f)
                        {
                            Player.m_localPlayer.UnequipItem(currentWeapon, true);
                        }
                    }
                }
            }
            
            float oldMana = _currentMana;
            // Regeneration also runs while draining, so the net loss is ManaDrain minus 3 per
            // second. The clamp turns a negative value, say -2, into 0.
            _currentMana = Mathf.Clamp(_currentMana + _manaRegen * Time.deltaTime, 0f, _maxMana);
            
            Instance._manaBar.UpdateMana(hud, _currentMana, _maxMana);
            // The label is only rewritten when the clamped value changed. At a steady 100 it stays
            // as it is.
            if (oldMana != _currentMana)
            {
                _manaBar.m_text.GetComponent<Text>().text = $"{(int)_currentMana} / {(int)_maxMana}";
            }
        }


        public bool HasMana(ItemDrop.ItemData weapon)
        {
            SkyheimItemData itemData = CommonUtils.GetItemComponent<SkyheimItemData>(weapon);
            // Weapons without SkyheimItemData always pass.
            return itemData == null || _currentMana >= itemData.ManaUsed;
        }

        public void ConsumeMana(SkyheimItemData itemData)
        {
            if (!Player.m_localPlayer.InGodMode())
            {
                // The result can go negative here. The next UpdateMana clamps it back to zero.
                _currentMana -= itemData.ManaUsed;
            }
        }

        [HarmonyPatch(typeof(Hud), "Awake")]
        [HarmonyPostfix]
        public static void Hud_Awake_Postfix(Hud __instance)
        {
            GameObject manaBar = Object.Instantiate(AssetManager.GetGameObject("mana_panel"), __instance.m_rootObject.transform);
            Instance._manaBar = manaBar.GetComponent<ManaBar>(); // mana_panel
        }

        [HarmonyPatch(typeof(Hud), "Update")]
        [HarmonyPostfix]
        public static void Hud_Update_Postfix(Hud __instance)
        {
            Instance.UpdateMana(__instance);
        }
    }
}
