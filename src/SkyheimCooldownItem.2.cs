/*
 * Cooldown overlay on an inventory or hotkey bar slot that shows the remaining time as text and as
 * a fill amount. Awake derives its slot from how many elements its parent grid or bar already
 * holds. While enabled, it is registered with SkyheimCooldown, whose Update calls SetCooldown.
 */
using UnityEngine;
using UnityEngine.UI;

public class SkyheimCooldownItem : MonoBehaviour
{
    public Vector2i Location { get; private set; } = new Vector2i(-1, -1);

    [SerializeField] private Text  _text;
    [SerializeField] private Image _swipe;

    public void SetCooldown(float duration, float pct)
    {
        _text.text = duration > 0.0f ? StatusEffect.GetTimeString(duration) : string.Empty;
        _swipe.fillAmount = pct;
    }

    public void Awake()
    {
        var invGrid = GetComponentInParent<InventoryGrid>();
        if (invGrid != null)
        {
            // The current element count is taken as this slot's index: index 11 in a grid of width
            // 8 gives column 3, row 1.
            var index = invGrid.m_elements.Count;
            var width = invGrid.m_width;
            var row = index / width;
            var col = index - row * width;
            Location = new Vector2i(col, row);
            return;
        }

        var hotkeyBar = GetComponentInParent<HotkeyBar>();
        if (hotkeyBar != null)
        {
            Location = new Vector2i(hotkeyBar.m_elements.Count, 0);
        }
    }

    public void OnEnable()
    {
        // A slot with no parent grid or bar keeps (-1, -1) and is only cleared, never registered.
        if (Location.x >= 0 && Location.y >= 0)
        {
            skyheim.SkyheimCooldown.Instance.RegisterUpdateable(this);
        }

        SetCooldown(0.0f, 0.0f);
    }

    public void OnDisable()
    {
        skyheim.SkyheimCooldown.Instance.UnregisterUpdateable(this);
        SetCooldown(0.0f, 0.0f);
    }
}
