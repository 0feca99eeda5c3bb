/*
 * UI component on an inventory or hotbar slot that shows a cooldown time as text and as an image
 * fill. Awake finds its slot position from how many elements its parent grid or hotbar already
 * holds. OnEnable registers it with SkyheimCooldown, whose Update then feeds it through
 * SetCooldown.
 */
using UnityEngine;
using UnityEngine.UI;

public class SkyheimCooldownItem : MonoBehaviour
{
    [SerializeField] private Text _text;
    [SerializeField] private Image _swipe;

    public Vector2i Location { get; private set; } = new Vector2i(-1, -1);

    public void SetCooldown(float duration, float pct)
    {
        // A duration of zero or less clears the text.
        _text.text = duration > 0 ? StatusEffect.GetTimeString(duration) : string.Empty;
        _swipe.fillAmount = pct;
    }

    public void Awake()
    {
        var inventoryGrid = GetComponentInParent<InventoryGrid>();
        if (inventoryGrid != null)
        {
            var count = inventoryGrid.m_elements.Count;
            var width = inventoryGrid.m_width;
            // The number of elements already created is this slot's index. For example, width 8
            // with 10 existing elements gives row 1, column 2.
            var row = count / width;
            Location = new Vector2i(count - row * width, row);
            return;
        }

        var hotbar = GetComponentInParent<HotkeyBar>();
        if (hotbar != null)
        {
            Location = new Vector2i(hotbar.m_elements.Count, 0);
        }
    }

    public void OnEnable()
    {
        // Location stays (-1, -1) outside a grid or hotbar, so such items are never registered.
        if (Location.x >= 0 && Location.y >= 0)
        {
            skyheim.SkyheimCooldown.Instance.RegisterUpdateable(this);
        }
        SetCooldown(0, 0);
    }

    public void OnDisable()
    {
        skyheim.SkyheimCooldown.Instance.UnregisterUpdateable(this);
        SetCooldown(0, 0);
    }
}
