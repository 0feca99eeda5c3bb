/*
 * Drives a replacement mana bar on the HUD. It hides the original bar and sizes the new one in
 * proportion to maximum mana. It raises the bar when the build or ship HUD is showing, and sets
 * its fast and slow fills to the same fraction of maximum.
 */
using HarmonyLib;
using skyheim;
using UnityEngine;
using UnityEngine.Serialization;

public class ManaBar : MonoBehaviour {
    [SerializeField]
    [FormerlySerializedAs("m_manaBar")]
    GameObject _manaBar;

    [SerializeField]
    [FormerlySerializedAs("m_manaAnimator")]
    Animator _manaAnimator;

    [SerializeField]
    [FormerlySerializedAs("m_manaBar2Root")]
    RectTransform _manaBar2Root;

    [SerializeField]
    [FormerlySerializedAs("m_manaBar2Fast")]
    GuiBar _manaBar2Fast;

    [SerializeField]
    [FormerlySerializedAs("m_manaBar2Slow")]
    GuiBar _manaBar2Slow;

    public GameObject m_text;

    readonly float _manaBarBorderBuffer = 16f;

    void SetManaBarSize(float size) {
        _manaBar2Root.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, size + _manaBarBorderBuffer);
        _manaBar2Slow.SetWidth(size);
        _manaBar2Fast.SetWidth(size);
    }

    public void UpdateMana(Hud hud, float mana, float maxMana) {
        _manaBar.SetActive(false);
        // The Visible flag is true only while mana is below maximum, so the animator can hide a
        // full bar.
        _manaAnimator.SetBool("Visible", mana < maxMana);
        // Width is 32 units per 25 mana. For example, 100 maximum mana gives 128-wide fills and a
        // 144-wide root once the 16-unit border buffer is added.
        SetManaBarSize(maxMana / 25f * 32f);
        RectTransform rectTransform = _manaBar2Root.transform as RectTransform;
        if (hud.m_buildHud.activeSelf || hud.m_shipHudRoot.activeSelf) {
            rectTransform.anchoredPosition = new Vector2(0f, 158f);
        }
        else {
            rectTransform.anchoredPosition = new Vector2(0f, 98f);
        }
        _manaBar2Slow.SetValue(mana / maxMana);
        _manaBar2Fast.SetValue(mana / maxMana);
    }
}
