/*
 * Inventory-screen panel for the altar, wired into InventoryGui through Harmony. A postfix on
 * Awake creates one shared instance and borrows the game's slot prefab, and a prefix suppresses
 * the game's container update while the panel is active. Show binds the panel to an altar and its
 * chest and builds two slots for grid cells (0,0) and (1,0). Update then keeps the chest claimed,
 * refreshes the hidden container grid and closes when the player walks away. Clicks pass through
 * the game's item handling, and any change in the chest's revision cancels a running imbue.
 */
using System.Linq;
using System.Linq.Expressions;
using HarmonyLib;
using skyheim;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SkyheimAltarPanel: MonoBehaviour {
    /// <summary>
    /// Set by the Awake postfix; the Harmony prefix and the altar's chest reach the panel through
    /// it.
    /// </summary>
    public static SkyheimAltarPanel Instance;

    [SerializeField]
    Transform _leftRoot;
    
    [SerializeField]
    Transform _rightRoot;

    [SerializeField]
    Text _header;

    [SerializeField]
    Text _timeText;

    [SerializeField]
    Text _descriptionText;

    /// <summary>
    /// Slot prefab copied from the game's container grid; CreateElement needs it to be set first.
    /// </summary>
    static GameObject s_inventoryElement;

    InventoryElement _leftSlot;
    InventoryElement _rightSlot;
    Container _container;
    SkyheimAltar _altar;
    /// <summary>
    /// Last seen chest revision; a different value means items moved.
    /// </summary>
    long _containerRevision;

    public static void Bind(Harmony harmony)
    {
        // Must run before InventoryGui wakes, or the postfix never creates Instance.
        harmony.PatchAll(typeof(SkyheimAltarPanel));
    }

    public void Show(SkyheimAltar altar)
    {
        // Slots are built on the first Show and reused afterwards.
        if (_leftSlot == null && _rightSlot == null) {
            _leftSlot = CreateElement(_leftRoot, new Vector2i(0, 0));
            _rightSlot = CreateElement(_rightRoot, new Vector2i(1, 0));
        }

        _altar = altar;
        _container = altar.Container;
        _containerRevision = _container.m_lastRevision;

        _header.text = _container.GetHoverName();
        // Replaces any earlier handler, so only the altar being shown refreshes the panel when its
        // run ends.
        _altar.OnProcessComplete = () => UpdateGui();
        gameObject.SetActive(true);
        UpdateGui();
    }
    
    protected void SetTimeRemaining(float t)
    {
        // Fractional seconds are dropped before formatting.
        float floor = Mathf.Floor(t);
        string text = StatusEffect.GetTimeString(floor);
        _timeText.text = SkyheimPlugin.L("$sh_altar_time_remaining", text);
    }

    protected void Awake() {
        // Stays subscribed while hidden; OnSelected ignores events unless the panel is active.
        InventoryGui.instance.m_playerGrid.m_onSelected += OnSelected;
    }

    protected void Update()
    {
        if (_container != null && _container.IsOwner()) {
            InventoryGui instance = InventoryGui.instance;
            // Reasserted every frame so the chest stays claimed while the panel is open.
            _container.SetInUse(true);
            // The game's container panel stays hidden, but its grid is still fed the chest
            // inventory, which the selection handling in OnLeftClick works on.
            instance.m_container.gameObject.SetActive(false);
            instance.m_containerGrid.UpdateInventory(_container.GetInventory(), null, instance.m_dragItem);
            if (instance.m_firstContainerUpdate) {
                instance.m_containerGrid.ResetView();
                instance.m_firstContainerUpdate = false;
            }

            float maxDistance = instance.m_autoCloseDistance;
            // Closes once the player is farther than the game's auto-close distance from the
            // chest.
            if (Vector3.Distance(_container.transform.position, Player.m_localPlayer.transform.position) > maxDistance) {
                Close();
            }
        }

        // The countdown is written only during a run; otherwise UpdateGui sets the status text.
        if (_altar != null && _altar.Processing) {
            SetTimeRemaining(_altar.TimeRemaining);
        }
    }

    private InventoryElement CreateElement(Transform parent, Vector2i position)
    {
        var root = GameObject.Instantiate(s_inventoryElement, parent);
        (root.transform as RectTransform).anchoredPosition = Vector2.zero;

        // Hides the hotkey label on the copied slot.
        root.transform.Find("binding").GetComponent<TMP_Text>().enabled = false;
        root.GetComponentInChildren<UIInputHandler>().m_onLeftDown = OnLeftClick;

        InventoryElement element = root.GetComponent<InventoryElement>();
        // The chest grid cell this slot displays.
        element.Position = position;
        element.m_icon = root.transform.Find("icon").GetComponent<Image>();
        element.m_amount = root.transform.Find("amount").GetComponent<TMP_Text>();
        element.m_quality = root.transform.Find("quality").GetComponent<TMP_Text>();
        element.m_equiped = root.transform.Find("equiped").GetComponent<Image>();
        element.m_queued = root.transform.Find("queued").GetComponent<Image>();
        element.m_noteleport = root.transform.Find("noteleport").GetComponent<Image>();
        element.m_food = root.transform.Find("foodicon").GetComponent<Image>();
        element.m_selected = root.transform.Find("selected").gameObject;
        element.m_tooltip = root.GetComponent<UITooltip>();
        element.m_durability = root.transform.Find("durability").GetComponent<GuiBar>();

        return element;
    }

    private void UpdateSlot(InventoryElement element)
    {
        ItemDrop.ItemData item = _container.GetInventory().GetItemAt(element.Position.x, element.Position.y);
        if (item != null) {
            element.m_icon.enabled = true;
            element.m_icon.sprite = item.GetIcon();
            element.m_icon.color = Color.white;

            // Durability shows only for items that use it and are below maximum.
            bool showDurability = item.m_shared.m_useDurability && (item.m_durability < item.GetMaxDurability());

            element.m_durability.gameObject.SetActive(showDurability);
            if (showDurability) {
                if (item.m_durability <= 0) {
                    element.m_durability.SetValue(1f);
                    // A broken item shows a full bar that blinks red with the sign of
                    // sin(10·time), about 1.6 times a second.
                    element.m_durability.SetColor(Mathf.Sin(Time.time * 10f) > 0 ? Color.red : new Color(0f, 0f, 0f, 0f));
                } else {
                    element.m_durability.SetValue(item.GetDurabilityPercentage());
                    element.m_durability.ResetColor();
                }
            }

            element.m_equiped.enabled = false;
            element.m_queued.enabled = false;
            element.m_noteleport.enabled = !item.m_shared.m_teleportable;
            element.m_food.enabled = false;

            element.m_quality.enabled = item.m_shared.m_maxQuality > 1;
            if (item.m_shared.m_maxQuality > 1) {
                element.m_quality.text = item.m_quality.ToString();
            }

            element.m_amount.enabled = item.m_shared.m_maxStackSize > 1;
            if (item.m_shared.m_maxStackSize > 1) {
                // Stack count reads as current over maximum, for example 3/10.
                element.m_amount.text = $"{item.m_stack}/{item.m_shared.m_maxStackSize}";
            }
        } else {
            element.m_durability.gameObject.SetActive(false);
            element.m_icon.enabled = false;
            element.m_amount.enabled = false;
            element.m_quality.enabled = false;
            element.m_equiped.enabled = false;
            element.m_queued.enabled = false;
            element.m_noteleport.enabled = false;
            element.m_food.enabled = false;
            // Empty cells clear the tooltip so a removed item's text does not linger.
            element.m_tooltip.m_text = "";
            element.m_tooltip.m_topic = "";
        }
    }

    [HarmonyPatch(typeof(InventoryGui), "Awake")]
    [HarmonyPostfix]
    protected static void InventoryGui_Awake_Postfix(InventoryGui __instance)
    {
        GameObject ui = GameObject.Instantiate(AssetManager.GetGameObject("altar_panel"), __instance.m_inventoryRoot.transform);
        Instance = ui.GetComponent<SkyheimAltarPanel>();

        UIGroupHandler groupHandler = ui.GetComponent<UIGroupHandler>();
        // Registers the panel's group handler alongside the inventory screen's existing UI groups.
        __instance.m_uiGroups = __instance.m_uiGroups.AddItem(groupHandler).ToArray();

        s_inventoryElement = __instance.m_containerGrid.m_elementPrefab;

        int invSibling = __instance.m_container.transform.GetSiblingIndex();
        // Sits right after the game's container panel in sibling order, so it draws just above it.
        ui.transform.SetSiblingIndex(invSibling + 1);
    }

    [HarmonyPatch(typeof(InventoryGui), "UpdateContainer")]
    [HarmonyPrefix]
    protected static bool InventoryGui_UpdateContainer_Prefix()
    {
        // Returning false skips the game's UpdateContainer while the panel is shown, leaving chest
        // handling to this panel's Update.
        return !Instance.gameObject.activeSelf;
    }

    private void CheckRevisionChanged()
    {
        if (_container.m_lastRevision != _containerRevision) {
            _containerRevision = _container.m_lastRevision;
            // Any inventory change cancels the run, even one that still satisfies the recipe.
            _altar.CancelProcess();
        }
    }

    private void OnLeftClick(UIInputHandler clickHandler)
    {
        GameObject button = clickHandler.gameObject;
        Vector2i buttonPos = GetButtonPos(button);
        ItemDrop.ItemData item = _container.GetInventory().GetItemAt(buttonPos.x, buttonPos.y);
        InventoryGrid.Modifier modifier = InventoryGrid.Modifier.Select;
        InventoryGrid containerGrid = InventoryGui.instance.m_containerGrid;
        // Handles the click as a plain select on the container grid at this slot's cell, so
        // picking up and dropping use the game's own logic.
        InventoryGui.instance.OnSelectedItem(containerGrid, item, buttonPos, modifier);
        CheckRevisionChanged();
        UpdateGui();
    }

    private void OnSelected(InventoryGrid grid, ItemDrop.ItemData data, Vector2i pos, InventoryGrid.Modifier modifier)
    {
        if (gameObject.activeSelf) {
            CheckRevisionChanged();
            UpdateGui();
        }
    }

    private Vector2i GetButtonPos(GameObject button) {
        // Any button other than the left slot's resolves to the right slot.
        if (_leftSlot.gameObject == button) {
            return _leftSlot.Position;
        }
        return _rightSlot.Position;
    }

    protected void OnDisable()
    {
        // Releasing the chest here lets the altar see the close and start a run. Before the first
        // Show there is no altar or chest to release.
        if (_altar != null) {
            _altar.OnProcessComplete = null;
            _container.SetInUse(false);
        }
        gameObject.SetActive(false);
    }

    private void UpdateGui() {
        UpdateSlot(_leftSlot);
        UpdateSlot(_rightSlot);

        SkyheimArmorRecipe recipe = _altar != null ? _altar.GetActiveRecipe() : null;
        _descriptionText.text = recipe != null ? recipe.GetImbueTooltip() : string.Empty;

        // During a run the time text is left to Update's countdown; otherwise it tells the player
        // the next step.
        if (!_altar.Processing) {
            if (recipe != null) {
                if (_altar.HasEitrShards(recipe)) {
                    _timeText.text = SkyheimPlugin.L("$sh_altar_close_to_start");
                }
                else {
                    _timeText.text = SkyheimPlugin.L("$sh_altar_needs_more_shards");
                }
            } else {
                _timeText.text = SkyheimPlugin.L("$sh_altar_place_armor");
            }
        }
    }

    private void Close() {
        // Hiding the panel triggers OnDisable, which releases the chest before the game closes its
        // container.
        gameObject.SetActive(false);
        InventoryGui.instance.CloseContainer();
    }
}
