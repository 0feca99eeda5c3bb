/*
 * The altar's UI panel. A Harmony postfix on InventoryGui.Awake creates it under the inventory
 * screen and exposes it through Instance. Show binds it to an altar and builds two item slots from
 * the game's own grid element prefab. While the panel is active, a prefix stops the stock
 * container update, and the panel's Update draws the container grid itself, keeps the container
 * marked in use and shows the time remaining. Clicks and selections refresh the slots and the
 * recipe text, and any change in the container's revision cancels the running process. Bind must
 * run for the patches to apply.
 */
using HarmonyLib;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ZenvodorAltarPanel : MonoBehaviour {
    /// <summary>
    /// Set by the postfix: one panel for each inventory screen.
    /// </summary>
    public static ZenvodorAltarPanel Instance;

    [SerializeField]
    private Transform _leftRoot;
    [SerializeField]
    private Transform _rightRoot;
    [SerializeField]
    private Text _header;
    [SerializeField]
    private Text _timeText;
    [SerializeField]
    private Text _descriptionText;

    /// <summary>
    /// The grid element prefab captured in the postfix, so CreateElement depends on
    /// InventoryGui.Awake having run.
    /// </summary>
    private static GameObject s_inventoryElement;

    private InventoryGrid.Element _leftSlot;
    private InventoryGrid.Element _rightSlot;

    private Container _container;
    private ZenvodorAltar _altar;

    /// <summary>
    /// The container revision last seen; a different value means the items have changed.
    /// </summary>
    private long _containerRevision;

    public static void Bind(Harmony harmony) {
        harmony.PatchAll(typeof(ZenvodorAltarPanel));
    }

    public void Show(ZenvodorAltar altar) {
        // Slots are built only on the first Show and then reused for every altar.
        if (_leftSlot == null && _rightSlot == null) {
            // Positions (0,0) and (1,0) map the two slots to the container's first two cells.
            _leftSlot = CreateElement(_leftRoot, new Vector2i(0, 0));
            _rightSlot = CreateElement(_rightRoot, new Vector2i(1, 0));
        }

        _altar = altar;
        _container = altar.Container;
        // Taken when the panel opens, so only later changes cancel a process.
        _containerRevision = _container.m_lastRevision;
        _header.text = _container.GetHoverName();

        // Replaces any earlier handler; OnDisable clears it again.
        _altar.OnProcessComplete = () => { UpdateGui(); };

        gameObject.SetActive(true);

        UpdateGui();
    }

    #region HUD Updating
    protected void SetTimeRemaining(float t) {
        // Floored so the display counts down in whole seconds.
        t = Mathf.Floor(t);
        string time = StatusEffect.GetTimeString(t, true, false);
        _timeText.text = $"Time Remaining: {time}";
    }
    #endregion

    protected void Awake() {
        // Hooks selection in the player's grid, so moving items from the player's inventory also
        // refreshes the panel.
        InventoryGui.instance.m_playerGrid.m_onSelected += this.OnSelected;
    }

    protected void Update() {
        if (_container != null && _container.IsOwner()) {
            InventoryGui inventoryGui = InventoryGui.instance;

            // Marks the container in use again every frame while the panel shows it.
            _container.SetInUse(true);
            // Hides the stock container window, but its grid is still updated so that dragging and
            // selection keep working.
            inventoryGui.m_container.gameObject.SetActive(false);
            inventoryGui.m_containerGrid.UpdateInventory(_container.GetInventory(), null, inventoryGui.m_dragItem);
            
            if (inventoryGui.m_firstContainerUpdate) {
                inventoryGui.m_containerGrid.ResetView();
                inventoryGui.m_firstContainerUpdate = false;
            }

            float maxDistance = inventoryGui.m_autoCloseDistance;
            // Closes the panel once the player is farther away than the inventory screen's
            // auto-close distance.
            if (Vector3.Distance(_container.transform.position, Player.m_localPlayer.transform.position) > maxDistance)
                Close();
        }

        if (_altar != null && _altar.Processing) {
            SetTimeRemaining(_altar.TimeRemaining);
        }
    }

    private InventoryGrid.Element CreateElement(Transform parent, Vector2i position) {
        GameObject element = Instantiate(s_inventoryElement, parent);
        (element.transform as RectTransform).anchoredPosition = Vector2.zero;
        // Hides the key-binding label that the prefab carries.
        element.transform.Find("binding").GetComponent<Text>().enabled = false;

        // Left clicks go to OnLeftClick instead of the stock grid's handler.
        element.GetComponentInChildren<UIInputHandler>().m_onLeftDown = OnLeftClick;

        return new InventoryGrid.Element {
            m_pos = position,
            m_go = element,
            m_icon = element.transform.Find("icon").GetComponent<Image>(),
            m_amount = element.transform.Find("amount").GetComponent<Text>(),
            m_quality = element.transform.Find("quality").GetComponent<Text>(),
            m_equiped = element.transform.Find("equiped").GetComponent<Image>(),
            m_queued = element.transform.Find("queued").GetComponent<Image>(),
            m_noteleport = element.transform.Find("noteleport").GetComponent<Image>(),
            m_food = element.transform.Find("foodicon").GetComponent<Image>(),
            m_selected = element.transform.Find("selected").gameObject,
            m_tooltip = element.GetComponent<UITooltip>(),
            m_durability = element.transform.Find("durability").GetComponent<GuiBar>()
        };
    }

    private void UpdateSlot(InventoryGrid.Element element) {
        ItemDrop.ItemData item = _container.GetInventory().GetItemAt(element.m_pos.x, element.m_pos.y);
        if (item != null) {
            element.m_icon.enabled = true;
            element.m_icon.sprite = item.GetIcon();
            element.m_icon.color = Color.white;

            // The durability bar shows only for items that use durability and are below their
            // maximum.
            bool showDurability = item.m_shared.m_useDurability && item.m_durability < item.GetMaxDurability();
            element.m_durability.gameObject.SetActive(showDurability);
            if (showDurability) {
                if (item.m_durability <= 0f) {
                    element.m_durability.SetValue(1f);
                    // A broken item shows a full bar that alternates between red and transparent
                    // with sin(10t), a cycle of about 0.63 seconds.
                    element.m_durability.SetColor(Mathf.Sin(Time.time * 10f) > 0f ? Color.red : new Color(0f, 0f, 0f, 0f));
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

            element.m_amount.enabled = (item.m_shared.m_maxStackSize > 1);
            if (item.m_shared.m_maxStackSize > 1) {
                // Shown as stack over maximum, for example "3/20".
                element.m_amount.text = string.Format("{0}/{1}", item.m_stack, item.m_shared.m_maxStackSize);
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
            element.m_tooltip.m_text = "";
            element.m_tooltip.m_topic = "";
        }
    }
    private void CheckRevisionChanged() {
        if (_container.m_lastRevision != _containerRevision) {
            _containerRevision = _container.m_lastRevision;
            // Any change to the contents while the panel is open, such as removing the armor
            // during a process, cancels the process.
            _altar.CancelProcess();
        }
    }

    private void OnLeftClick(UIInputHandler clickHandler) {
        GameObject go = clickHandler.gameObject;
        Vector2i buttonPos = GetButtonPos(go);
        ItemDrop.ItemData itemAt = _container.GetInventory().GetItemAt(buttonPos.x, buttonPos.y);
        InventoryGrid.Modifier mod = InventoryGrid.Modifier.None;

        var grid = InventoryGui.instance.m_containerGrid;
        // Passes the click to the stock item handling for the container grid, so picking up,
        // dropping and swapping work as in a normal container.
        InventoryGui.instance.OnSelectedItem(grid, itemAt, buttonPos, mod);

        CheckRevisionChanged();
        UpdateGui();
    }

    private void OnSelected(InventoryGrid grid, ItemDrop.ItemData data, Vector2i pos, InventoryGrid.Modifier modifier) {
        // Reacts only while the panel is shown.
        if (gameObject.activeSelf) {
            CheckRevisionChanged();
            UpdateGui();
        }
    }

    private Vector2i GetButtonPos(GameObject button) {
        // Any button other than the left slot is treated as the right slot.
        if (_leftSlot.m_go == button)
            return _leftSlot.m_pos;
        return _rightSlot.m_pos;
    }

    protected void OnDisable() {
        // Detaches the panel's refresh and releases the container when the panel closes.
        _altar.OnProcessComplete = null;
        _container.SetInUse(false);
        gameObject.SetActive(false);
    }

    private void UpdateGui() {
        UpdateSlot(_leftSlot);
        UpdateSlot(_rightSlot);

        ZenvodorArmorRecipe recipe = _altar != null ? _altar.GetActiveRecipe() : null;
        _descriptionText.text = recipe != null ? recipe.GetImbueTooltip() : string.Empty;
        
        // Status text is set only while idle; during a process, Update writes the time remaining
        // into the same field.
        if (!_altar.Processing) {
            if (recipe != null) {
                if (_altar.HasEitrShards(recipe)) {
                    _timeText.text = "Close Chest to start";
                } else {
                    _timeText.text = "Needs more Eitr Shards";
                }
            } else {
                _timeText.text = "Place a valid armor to imbue";
            }
        }
    }

    private void Close() {
        gameObject.SetActive(false);
        InventoryGui.instance.CloseContainer();
    }

    #region Patching
    [HarmonyPatch(typeof(InventoryGui), "Awake")]
    [HarmonyPostfix]
    protected static void InventoryGui_Awake_Postfix(InventoryGui __instance) {
        var panel = Instantiate(AssetManager.GetGameObject("altar_panel"), __instance.m_inventoryRoot.transform);
        Instance = panel.GetComponent<ZenvodorAltarPanel>();

        var group = panel.GetComponent<UIGroupHandler>();
        // Adds the panel to the inventory screen's UI groups so group navigation includes it.
        __instance.m_uiGroups = __instance.m_uiGroups.AddItem(group).ToArray();

        s_inventoryElement = __instance.m_containerGrid.m_elementPrefab;

        int containerIndex = __instance.m_container.transform.GetSiblingIndex();
        // Placed right after the stock container in sibling order, so it draws above that
        // container.
        panel.transform.SetSiblingIndex(containerIndex + 1);
    }

    [HarmonyPatch(typeof(InventoryGui), "UpdateContainer")]
    [HarmonyPrefix]
    protected static bool InventoryGui_UpdateContainer_Prefix() {
        // Returning false skips the original UpdateContainer while the panel is active.
        return !Instance.gameObject.activeSelf;
    }
    #endregion
}
