/*
 * Drives the altar piece the way a player would. A chest is spawned from the scene prefab and
 * filled with one armour and some shards, opened and closed through its interaction and the
 * inventory GUI, and time passes by running host frames. Each test makes its own PluginHost in a
 * using block, so it is disposed when the test ends. The helpers find the panel singleton's parts
 * by child name (time, header, description, left and right slots), so they depend on that layout.
 * The assertions cover the start rules, run times, the custom data written on the armour, its
 * tooltip and worn stats, cancelling, god mode, rebuilding from the zdo and the station level.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class AltarTests
{
    private static Inventory Chest(SkyheimAltar altar) => altar.Container.GetInventory();
    private static SkyheimAltarPanel Panel => SkyheimAltarPanel.Instance;
    /// <summary>
    /// The "time" text carries the status messages as well as the countdown, such as "Close Chest
    /// to start", "Needs more Eitr Shards" or "Time Remaining: 20".
    /// </summary>
    private static string Status => Panel.transform.Find("time").GetComponent<Text>().text;
    private static bool Effect(SkyheimAltar altar) => altar.transform.Find("effect").gameObject.activeSelf;
    /// <summary>
    /// A click is simulated by calling OnPointerDown on the slot's handler. Clicking a panel slot
    /// and then a grid cell moves that slot's item into the cell, as TakeOut and the shard test do.
    /// </summary>
    private static void Click(Transform slot) => slot.GetComponent<UIInputHandler>().OnPointerDown();
    private static Transform Slot(string side) => Panel.transform.Find(side).GetChild(0);
    /// <summary>
    /// Cell 0 of the player grid is the cell that is read back as GetItemAt(0, 0).
    /// </summary>
    private static Transform Cell(int index) => InventoryGui.instance.m_playerGrid.m_elements[index].m_go.transform;
    /// <summary>
    /// Seconds are turned into a whole count of frames and the remainder is dropped, so a wait has
    /// to pass a limit by more than one frame time.
    /// </summary>
    private static void Seconds(float s) => PluginHost.RunFrames((int)(s / PluginHost.FrameTime));

    // Built as the game builds a piece: an instance of the scene's prefab, then items put in its chest.
    private static SkyheimAltar Place(string armour, int shards)
    {
        // The altar sits one unit along x. The walk-away test later moves the player to x = 10 to
        // leave its range.
        var altar = Object.Instantiate(ZNetScene.instance.GetPrefab("sh_altar"), new Vector3(1f, 0f, 0f), Quaternion.identity).GetComponent<SkyheimAltar>();
        Chest(altar).AddItem(ObjectDB.instance.GetItemPrefab(armour), 1);
        // With zero shards nothing is added, so the chest holds only the armour, as the
        // station-level test needs.
        if (shards > 0) Chest(altar).AddItem(ObjectDB.instance.GetItemPrefab("sh_eitr_shard"), shards);
        return altar;
    }

    private static void Open(SkyheimAltar altar)
    {
        ((Interactable)altar.Container).Interact(Player.m_localPlayer, false, false);
        PluginHost.RunFrames(2);
    }

    private static void Close()
    {
        InventoryGui.instance.Hide();
        PluginHost.RunFrames(1);
    }

    /// <summary>
    /// Opening and then closing the chest is what starts a run, since in the first test Processing
    /// turns true only on Close. The given seconds then pass.
    /// </summary>
    private static SkyheimAltar Imbue(string armour, int shards, float seconds)
    {
        var altar = Place(armour, shards);
        Open(altar);
        Close();
        Seconds(seconds);
        return altar;
    }

    // Takes the armour out through the panel into the player's first cell and hovers it there.
    private static (ItemDrop.ItemData, UITooltip) TakeOut(SkyheimAltar altar)
    {
        Open(altar);
        Click(Slot("left"));
        Click(Cell(0));
        // The hover fills the cell tooltip's topic and text, which the tests read.
        Cell(0).GetComponent<UIInputHandler>().OnPointerEnter();
        return (Player.m_localPlayer.GetInventory().GetItemAt(0, 0), Cell(0).GetComponent<UITooltip>());
    }

    [Fact]
    public void ClosingTheAltarImbuesTheArmour()
    {
        using var host = new PluginHost();
        var player = Player.m_localPlayer;
        Assert.Contains(Panel.GetComponent<UIGroupHandler>(), InventoryGui.instance.m_uiGroups);
        var altar = Place("ArmorBronzeChest", 5);
        Open(altar);
        Assert.True(Panel.gameObject.activeInHierarchy);
        Assert.Equal("Altar", Panel.transform.Find("header").GetComponent<Text>().text);
        Assert.Equal("Close Chest to start", Status);
        Assert.Contains("Eitr Regen Modifier: <color=orange>+10%</color>", Panel.transform.Find("description").GetComponent<Text>().text);
        // The right slot shows the shard count out of 50, here 5.
        Assert.Equal("5/50", Slot("right").Find("amount").GetComponent<TMP_Text>().text);
        Assert.False(Slot("left").Find("binding").GetComponent<TMP_Text>().enabled);

        Close();
        Assert.True(altar.Processing);
        Assert.True(Effect(altar));
        // For a bronze chest with 5 shards the run is still going 28 seconds after closing and is
        // over by 31, so it ends between the two.
        Seconds(28f);
        Assert.True(altar.Processing);
        Seconds(3f);
        Assert.False(altar.Processing);
        Assert.False(Effect(altar));
        var armour = Chest(altar).GetItemAt(0, 0);
        Assert.Single(Chest(altar).GetAllItems());
        // The values are kept as strings in the item's custom data. The tooltip shows the
        // fractions as percentages: 0.1 as +10% regen and 0.25 as -25% armour.
        Assert.Equal(new[] { "Eitr", "20", "0.1", "0.25", "Imbued $item_armorbronzechest" },
            new[] { "sh_mod_type", "sh_mod_eitr", "sh_mod_eitr_regen", "sh_mod_armor", "sh_mod_name" }.Select(x => armour.m_customData[x]));

        var (item, tooltip) = TakeOut(altar);
        Assert.Same(armour, item);
        Assert.Equal("Imbued $item_armorbronzechest", tooltip.m_topic);
        Assert.Contains("Armor: 6\n\nEitr Imbued\nMaximum Eitr: <color=orange>+20</color>\nEitr Regen: <color=orange>+10%</color>\nArmor: <color=orange>-25%</color>", tooltip.m_text);
        player.EquipItem(item);
        PluginHost.RunFrames(1);
        Assert.Equal(20f, player.GetMaxEitr());
        Assert.Equal(6f, player.GetBodyArmor());
        // The regen modifier is compared to 3 decimal places rather than exactly.
        Assert.Equal(0.1f, player.GetEquipmentEitrRegenModifier(), 3);

        var drop = Object.Instantiate(item.m_dropPrefab).GetComponent<ItemDrop>();
        drop.m_itemData = item;
        // A world drop that shares the item data shows the stored name, with its $item token
        // resolved to the display name.
        Assert.Equal("Imbued Bronze plate cuirass", drop.GetHoverName());
        Assert.StartsWith("Imbued Bronze plate cuirass\n", drop.GetHoverText());
    }

    [Fact]
    public void ImbueWithoutRegenOrArmourCutShowsOnlyItsLines()
    {
        using var host = new PluginHost();
        var player = Player.m_localPlayer;
        var altar = Place("HelmetBronze", 3);
        Open(altar);
        Assert.DoesNotContain("Eitr Regen", Panel.transform.Find("description").GetComponent<Text>().text);
        Close();
        // A helmet with 3 shards is done by 21 seconds and gains only maximum eitr. Its tooltip
        // therefore ends after that line, and the regen modifier stays 0.
        Seconds(21f);
        var (item, tooltip) = TakeOut(altar);
        Assert.EndsWith("Armor: 4\n\nEitr Imbued\nMaximum Eitr: <color=orange>+10</color>\n", tooltip.m_text);
        player.EquipItem(item);
        PluginHost.RunFrames(1);
        Assert.Equal((10f, 4f, 0f), (player.GetMaxEitr(), player.GetBodyArmor(), player.GetEquipmentEitrRegenModifier()));
    }

    [Fact]
    public void TooFewShardsStartNothing()
    {
        using var host = new PluginHost();
        // Four shards are one short of what the bronze chest needs; 5 started a run above. The
        // shards stay in their cell and the armour gets no mod keys.
        var altar = Place("ArmorBronzeChest", 4);
        Open(altar);
        Assert.Equal("Needs more Eitr Shards", Status);
        Close();
        Seconds(31f);
        Assert.False(altar.Processing);
        Assert.Equal(4, Chest(altar).GetItemAt(1, 0).m_stack);
        Assert.False(Chest(altar).GetItemAt(0, 0).m_customData.ContainsKey("sh_mod_type"));
    }

    [Fact]
    public void TakingShardsOutCancelsTheRunningImbue()
    {
        using var host = new PluginHost();
        var altar = Imbue("ArmorBronzeChest", 5, 10f);
        Open(altar);
        // Ten seconds into a run of about 30 leaves 20: 30 − 10 = 20.
        Assert.Equal("Time Remaining: 20", Status);
        Click(Slot("right"));
        // Moving the shards out cancels the run at once, while the chest is still open, and all 5
        // shards end up in the player's first cell.
        Click(Cell(0));
        Assert.False(altar.Processing);
        Assert.False(Effect(altar));
        Assert.Equal("Needs more Eitr Shards", Status);
        Assert.False(Slot("right").Find("icon").GetComponent<Image>().enabled);
        Close();
        Seconds(31f);
        Assert.False(Chest(altar).GetItemAt(0, 0).m_customData.ContainsKey("sh_mod_type"));
        Assert.Equal(5, Player.m_localPlayer.GetInventory().GetItemAt(0, 0).m_stack);
    }

    [Fact]
    public void ImbuedArmourIsNotImbuedAgain()
    {
        using var host = new PluginHost();
        var altar = Imbue("ArmorBronzeChest", 5, 31f);
        Chest(altar).AddItem(ObjectDB.instance.GetItemPrefab("sh_eitr_shard"), 5);
        Open(altar);
        // Armour that already carries sh_mod_type is not taken as valid, even with enough shards
        // added, and the description stays empty.
        Assert.Equal("Place a valid armor to imbue", Status);
        Assert.Equal("", Panel.transform.Find("description").GetComponent<Text>().text);
        Close();
        Assert.False(altar.Processing);
    }

    [Fact]
    public void GodModeImbuesInFiveSeconds()
    {
        using var host = new PluginHost();
        Player.m_localPlayer.SetGodMode(true);
        // God mode cuts the run to about five seconds: it is still going at 3.9 seconds and done
        // by 5.1.
        var altar = Imbue("ArmorBronzeChest", 5, 3.9f);
        Assert.True(altar.Processing);
        Seconds(1.2f);
        Assert.False(altar.Processing);
        Assert.True(Chest(altar).GetItemAt(0, 0).m_customData.ContainsKey("sh_mod_eitr"));
    }

    [Fact]
    public void AltarWakingAgainReadsTheRunningImbueFromItsZdo()
    {
        using var host = new PluginHost();
        var altar = Imbue("ArmorBronzeChest", 5, 10f);
        var zdo = altar.GetComponent<ZNetView>().GetZDO();
        Object.Destroy(altar.gameObject);
        // Recreating the object from the same zdo restores the run and its effect, with about 20
        // of 30 seconds left after the 10 that passed.
        var again = ZNetScene.instance.CreateObject(zdo).GetComponent<SkyheimAltar>();
        Assert.True(again.Processing);
        Assert.True(Effect(again));
        Assert.InRange(again.TimeRemaining, 19f, 21f);
    }

    [Fact]
    public void OpenChestIsDeniedToOthersAndClosesWhenThePlayerWalksAway()
    {
        using var host = new PluginHost();
        var player = Player.m_localPlayer;
        var altar = Place("ArmorBronzeChest", 5);
        Open(altar);
        Assert.True(altar.Container.IsInUse());
        // While the altar is open, the inventory GUI's own container view stays hidden and the
        // altar panel takes its place.
        Assert.False(InventoryGui.instance.m_container.gameObject.activeSelf);
        ((Interactable)altar.Container).Interact(player, false, false);
        // A second interact while the chest is in use is refused with the in-use message.
        Assert.Equal("$msg_inuse", player.m_lastMessage);

        player.transform.position = new Vector3(10f, 0f, 0f);
        PluginHost.RunFrames(2);
        Assert.False(Panel.gameObject.activeSelf);
        Assert.False(InventoryGui.instance.IsContainerOpen());
        // Walking away closes the chest, and closing is what starts the run, so the altar is now
        // processing.
        Assert.True(altar.Processing);
    }

    [Fact]
    public void AltarStationReportsLevelFive()
    {
        using var host = new PluginHost();
        var altar = Place("HelmetBronze", 0);
        var bench = Object.Instantiate(ZNetScene.instance.GetPrefab("piece_workbench"));
        // The altar's crafting station reports level 5, against 1 for a plain workbench.
        Assert.Equal(5, altar.GetComponent<CraftingStation>().GetLevel());
        Assert.Equal(1, bench.GetComponent<CraftingStation>().GetLevel());
    }
}
