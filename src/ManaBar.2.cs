/*
 * Drives a mana bar display. Each UpdateMana call hides an older bar object and shows the animated
 * bar only while mana is below its maximum. It also scales the bar's width with maximum mana,
 * raises the bar when the build or ship HUD is showing, and sets both the fast and the slow fill
 * bar to the current fraction of mana.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class ManaBar : MonoBehaviour {

    [SerializeField]
    [FormerlySerializedAs("m_manaBar")]
    private GameObject _manaBar;
    [SerializeField]
    [FormerlySerializedAs("m_manaAnimator")]
    private Animator _manaAnimator;
    [SerializeField]
    [FormerlySerializedAs("m_manaBar2Root")]
    private RectTransform _manaBar2Root;
    [SerializeField]
    [FormerlySerializedAs("m_manaBar2Fast")]
    private GuiBar _manaBar2Fast;
    [SerializeField]
    [FormerlySerializedAs("m_manaBar2Slow")]
    private GuiBar _manaBar2Slow;

    /// <summary>
    /// Extra width given to the root so that its frame surrounds the fill bars.
    /// </summary>
    private readonly float _manaBarBorderBuffer = 16f;

    private void SetManaBarSize(float size) {
        this._manaBar2Root.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, size + this._manaBarBorderBuffer);
        this._manaBar2Slow.SetWidth(size);
        this._manaBar2Fast.SetWidth(size);
    }

    public void UpdateMana(Hud hud, float mana, float maxMana) {
        this._manaBar.SetActive(false);
        this._manaAnimator.SetBool("Visible", mana < maxMana);
        // Width is 32 units per 25 maximum mana. For example, maxMana 100 gives fill bars 128 wide
        // and a root 144 wide.
        this.SetManaBarSize(maxMana / 25f * 32f);
        var rectTransform = this._manaBar2Root.transform as RectTransform;
        if (hud.m_buildHud.activeSelf || hud.m_shipHudRoot.activeSelf) {
            rectTransform.anchoredPosition = new Vector2(0.0f, 158f);
        } else {
            rectTransform.anchoredPosition = new Vector2(0.0f, 98f);
        }

        // Both bars receive the same fraction; for example, 30 of 120 mana gives 0.25.
        this._manaBar2Slow.SetValue(mana / maxMana);
        this._manaBar2Fast.SetValue(mana / maxMana);
    }
}
