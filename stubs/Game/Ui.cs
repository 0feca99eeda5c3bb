// Stand-in for the game's screens and texts: inventory screen and grids, HUD hotbar, UI parts, console, localization.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;
    public RectTransform m_inventoryRoot, m_player, m_container;
    public InventoryGrid m_playerGrid, m_containerGrid;
    public UIGroupHandler[] m_uiGroups = new UIGroupHandler[0];
    public ItemDrop.ItemData m_dragItem;
    public bool m_firstContainerUpdate = true;
    public float m_autoCloseDistance = 4f;
    private Inventory m_dragInventory;
    private Container m_currentContainer;
    private bool m_visible;

    // Builds the screen as the scene holds it: the root with the player's grid and the container's grid.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        instance = this;
        m_inventoryRoot = StandInParts.Child("root", transform).AddComponent<RectTransform>();
        m_player = StandInParts.Child("Player", m_inventoryRoot).AddComponent<RectTransform>();
        m_container = StandInParts.Child("Container", m_inventoryRoot).AddComponent<RectTransform>();
        m_playerGrid = NewGrid("PlayerGrid", m_player);
        m_containerGrid = NewGrid("ContainerGrid", m_container);
        m_uiGroups = new[] { m_player.gameObject.AddComponent<UIGroupHandler>(), m_container.gameObject.AddComponent<UIGroupHandler>() };
        m_container.gameObject.SetActive(false);
    }

    // The screen starts hidden.
    private void Start() => m_inventoryRoot.gameObject.SetActive(m_visible);

    private void Update()
    {
        var player = Player.m_localPlayer;
        if (m_visible && player)
        {
            m_playerGrid.UpdateInventory(player.GetInventory(), player, m_dragItem);
            UpdateContainer(player);
        }
    }

    public bool IsContainerOpen() => m_currentContainer;

    /// <summary>
    /// activeGroup is ignored in this stub, unlike the game, where it picks which UI group starts
    /// active.
    /// </summary>
    public void Show(Container container, int activeGroup = 1)
    {
        m_visible = true;
        m_inventoryRoot.gameObject.SetActive(true);
        if (container)
        {
            m_currentContainer = container;
            m_firstContainerUpdate = true;
        }
    }

    public void Hide()
    {
        m_visible = false;
        CloseContainer();
        m_inventoryRoot.gameObject.SetActive(false);
    }

    public void CloseContainer()
    {
        m_dragItem = null;
        m_dragInventory = null;
        if (m_currentContainer)
        {
            m_currentContainer.SetInUse(false);
        }
        m_currentContainer = null;
        m_container.gameObject.SetActive(false);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateContainer(Player player)
    {
        if (!m_currentContainer || !m_currentContainer.IsOwner())
        {
            m_container.gameObject.SetActive(false);
            return;
        }
        m_currentContainer.SetInUse(true);
        m_container.gameObject.SetActive(true);
        m_containerGrid.UpdateInventory(m_currentContainer.GetInventory(), null, m_dragItem);
        if (m_firstContainerUpdate)
        {
            m_containerGrid.ResetView();
            m_firstContainerUpdate = false;
        }
        if (Vector3.Distance(m_currentContainer.transform.position, player.transform.position) > m_autoCloseDistance)
        {
            CloseContainer();
        }
    }

    // A selection picks the item up; the next one drops it at the selected cell.
    public void OnSelectedItem(InventoryGrid grid, ItemDrop.ItemData item, Vector2i pos, InventoryGrid.Modifier mod)
    {
        // The modifier is ignored in this stub: a selection always picks up or drops the whole
        // stack, unlike the game, where a modifier can split the stack or move it to the other
        // inventory.
        var inventory = grid == m_playerGrid ? Player.m_localPlayer.GetInventory() : m_currentContainer ? m_currentContainer.GetInventory() : null;
        if (m_dragItem != null && inventory != null)
        {
            inventory.MoveItemToThis(m_dragInventory, m_dragItem, pos.x, pos.y);
            m_dragItem = null;
            m_dragInventory = null;
        }
        else if (item != null)
        {
            m_dragItem = item;
            m_dragInventory = inventory;
        }
    }

    private InventoryGrid NewGrid(string name, Transform parent)
    {
        var grid = StandInParts.Child(name, parent).AddComponent<InventoryGrid>();
        grid.m_elementPrefab = StandInParts.SlotPrefab(name + "Element");
        grid.m_tooltipAnchor = grid.gameObject.AddComponent<RectTransform>();
        grid.m_onSelected = OnSelectedItem;
        return grid;
    }
}

public class InventoryGrid : MonoBehaviour
{
    public enum Modifier { Select, None }

    public class Element
    {
        public Vector2i m_pos;
        public GameObject m_go;
        public Image m_icon;
        public Text m_amount, m_quality;
        public Image m_equiped, m_queued, m_noteleport, m_food;
        public GameObject m_selected;
        public UITooltip m_tooltip;
        public GuiBar m_durability;
    }

    public GameObject m_elementPrefab;
    public RectTransform m_tooltipAnchor;
    public int m_width = 8, m_height = 4;
    public Action<InventoryGrid, ItemDrop.ItemData, Vector2i, Modifier> m_onSelected;
    public List<Element> m_elements = new List<Element>();
    private Inventory m_inventory;

    public Inventory GetInventory() => m_inventory;

    /// <summary>
    /// Does nothing in this stub, unlike the game, where it returns the grid's scroll view to its
    /// start.
    /// </summary>
    public void ResetView()
    {
    }

    // One slot per cell, built under the grid from the element prefab; each joins m_elements after it wakes.
    public void UpdateInventory(Inventory inventory, Player player, ItemDrop.ItemData dragItem)
    {
        m_inventory = inventory;
        if (m_elements.Count != inventory.GetWidth() * inventory.GetHeight())
        {
            m_elements.ForEach(x => Destroy(x.m_go));
            m_elements.Clear();
            m_width = inventory.GetWidth();
            m_height = inventory.GetHeight();
            for (int i = 0; i < m_width * m_height; i++)
            {
                var go = Instantiate(m_elementPrefab, transform);
                var element = new Element { m_pos = new Vector2i(i % m_width, i / m_width), m_go = go, m_tooltip = go.GetComponent<UITooltip>() };
                element.m_icon = go.transform.Find("icon").GetComponent<Image>();
                var input = go.GetComponent<UIInputHandler>();
                input.m_onLeftDown = _ => m_onSelected?.Invoke(this, ItemAt(element), element.m_pos, Modifier.Select);
                input.m_onPointerEnter = _ => { if (ItemAt(element) != null) CreateItemTooltip(ItemAt(element), element.m_tooltip); };
                m_elements.Add(element);
            }
        }
        // Only the icon is refreshed in this stub; the amount, quality, durability bar and the
        // equipped, queued and food marks are never set, unlike the game, which updates them on
        // each call.
        foreach (var element in m_elements)
        {
            element.m_icon.enabled = ItemAt(element) != null;
            element.m_icon.sprite = ItemAt(element)?.GetIcon();
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CreateItemTooltip(ItemDrop.ItemData item, UITooltip tooltip) => tooltip.Set(item.m_shared.m_name, item.GetTooltip(), m_tooltipAnchor);

    private ItemDrop.ItemData ItemAt(Element element) => m_inventory.GetItemAt(element.m_pos.x, element.m_pos.y);
}

// The slot component that the game's inventory-slot prefab carries.
public class InventoryElement : MonoBehaviour
{
    public Vector2i Position { get; set; }
    public Image m_icon;
    public TMP_Text m_amount, m_quality;
    public Image m_equiped, m_queued, m_noteleport, m_food;
    public GameObject m_selected;
    public UITooltip m_tooltip;
    public GuiBar m_durability;
}

public class HotkeyBar : MonoBehaviour
{
    public class ElementData
    {
        public GameObject m_go;
    }

    public GameObject m_elementPrefab;
    public List<ElementData> m_elements = new List<ElementData>();

    // Eight slots for the first row of the local player's inventory.
    private void Update()
    {
        // This stub only builds the eight slots once and never fills them, unlike the game, which
        // refreshes the icons and amounts of the hotbar's items.
        if (m_elements.Count > 0 || !Player.m_localPlayer)
        {
            return;
        }
        for (int i = 0; i < 8; i++)
        {
            m_elements.Add(new ElementData { m_go = Instantiate(m_elementPrefab, transform) });
        }
    }
}

public class Hud : MonoBehaviour
{
    public static Hud instance;
    public GameObject m_rootObject, m_buildHud, m_shipHudRoot;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        instance = this;
        m_rootObject = StandInParts.Child("hudroot", transform);
        StandInParts.Child("HotKeyBar", m_rootObject.transform).AddComponent<HotkeyBar>().m_elementPrefab = StandInParts.SlotPrefab("HotkeyElement");
    }

    /// <summary>
    /// Empty in this stub, unlike the game, where the HUD's parts are updated each frame.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
    }
}

public class MessageHud : MonoBehaviour
{
    public enum MessageType { TopLeft = 1, Center = 2 }
}

public class UITooltip : MonoBehaviour
{
    public string m_text = "", m_topic = "";
    public RectTransform m_anchor;

    public void Set(string topic, string text, RectTransform anchor = null)
    {
        m_topic = topic;
        m_text = text;
        m_anchor = anchor;
    }
}

public class UIInputHandler : MonoBehaviour
{
    /// <summary>
    /// In this stub every OnPointerDown call counts as a left press with no button check, unlike
    /// the game, which sends right and middle presses to their own callbacks.
    /// </summary>
    public Action<UIInputHandler> m_onLeftDown, m_onPointerEnter;
    // Stand-in for the pointer events: a left click and the pointer entering.
    public void OnPointerDown() => m_onLeftDown?.Invoke(this);
    public void OnPointerEnter() => m_onPointerEnter?.Invoke(this);
}

public class UIGroupHandler : MonoBehaviour
{
}

public class GuiBar : MonoBehaviour
{
    public float m_value = 1f, m_width;
    public Color m_color = Color.white;
    public void SetValue(float value) => m_value = value;
    public void SetWidth(float width) => m_width = width;
    public void SetColor(Color color) => m_color = color;
    public void ResetColor() => m_color = Color.white;
}

public class Console : MonoBehaviour
{
    public static Console instance;
    public readonly List<string> m_lines = new List<string>();

    private void Awake() => instance = this;

    public void Print(string text)
    {
        m_lines.Add(text);
        System.Console.WriteLine(text);
    }

    // The typed line: `raiseskill NAME N` or `resetskill NAME`, on the local player's skills.
    public void RunCommand(string text)
    {
        // Only these two commands run in this stub, with no cheat mode needed, unlike the game,
        // whose console holds these skill cheats behind its dev-command switch.
        var args = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        var skills = Player.m_localPlayer ? Player.m_localPlayer.GetSkills() : null;
        if (skills == null || args.Length < 2)
        {
            return;
        }
        if (args[0] == "raiseskill" && args.Length == 3 && float.TryParse(args[2], NumberStyles.Float, CultureInfo.InvariantCulture, out float value))
        {
            skills.CheatRaiseSkill(args[1], value);
        }
        else if (args[0] == "resetskill" && args.Length == 2)
        {
            skills.CheatResetSkill(args[1]);
        }
    }
}

public class Localization
{
    internal static Localization s_instance;
    private readonly Dictionary<string, string> m_words = new Dictionary<string, string>
    {
        ["msg_inuse"] = "In use", ["item_wood"] = "Wood", ["item_stone"] = "Stone", ["item_resin"] = "Resin", ["item_coins"] = "Coins",
        ["item_armorbronzechest"] = "Bronze plate cuirass", ["item_hammer"] = "Hammer", ["piece_workbench"] = "Workbench",
        ["piece_chest_wood"] = "Chest", ["enemy_greydwarf"] = "Greydwarf", ["se_wet_name"] = "Wet",
    };
    private string m_language = "English";

    public static Localization instance => s_instance ??= new Localization();

    public string GetSelectedLanguage() => m_language;
    public void SetLanguage(string language) => m_language = language;
    public void AddWord(string key, string text) => m_words[key] = text;

    // `$key` tokens become their words; unknown ones stay as they are.
    public string Localize(string text) => Regex.Replace(text, @"\$(\w+)", m => m_words.TryGetValue(m.Groups[1].Value, out var word) ? word : m.Value);

    // Then the words fill the placeholders `$1`, `$2`, ...
    public string Localize(string text, params string[] words)
    {
        text = Localize(text);
        for (int i = words.Length; i > 0; i--)
        {
            text = text.Replace("$" + i, words[i - 1]);
        }
        return text;
    }
}

// Stand-in only: builds the children and the inventory-slot prefab that the game's scenes hold.
internal static class StandInParts
{
    public static GameObject Child(string name, Transform parent, bool prefab = false)
    {
        var go = prefab ? GameObject.NewPrefab(name) : new GameObject(name);
        go.transform.SetParent(parent, false);
        return go;
    }

    public static GameObject SlotPrefab(string name)
    {
        var root = GameObject.NewPrefab(name);
        root.AddComponent<RectTransform>();
        root.AddComponent<InventoryElement>();
        root.AddComponent<UITooltip>();
        root.AddComponent<UIInputHandler>();
        foreach (var text in new[] { "binding", "amount", "quality" })
        {
            Child(text, root.transform, true).AddComponent<TextMeshProUGUI>();
        }
        foreach (var image in new[] { "icon", "equiped", "queued", "noteleport", "foodicon" })
        {
            Child(image, root.transform, true).AddComponent<Image>();
        }
        Child("selected", root.transform, true);
        Child("durability", root.transform, true).AddComponent<GuiBar>();
        return root;
    }
}
