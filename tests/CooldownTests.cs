/*
 * Checks the per-weapon cooldowns the plugin adds. A used weapon is refused until its time runs
 * down, and the refusal shows through Attack.HaveAmmo, which god mode lifts. Inventory and hotbar
 * slots draw the time left for the item in their place. Only long cooldowns survive a profile save
 * and load.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static PluginHost;

public class CooldownTests
{
    private static Player P => Player.m_localPlayer;

    [Fact]
    public void UsedWeaponIsRefusedUntilItsCooldownRunsDown()
    {
        using var host = new PluginHost();
        var blink = Equip("sh_staff_blink");
        var other = P.GetInventory().AddItem(blink.m_dropPrefab, 1);
        Assert.True(P.StartAttack());
        PluginHost.RunFrames(255);
        // After 255 frames the blink staff is still cooling, and a second staff of the same kind
        // is refused too, so the cooldown isn't tied to one item instance. Ten frames later the
        // attack is allowed.
        Assert.False(P.StartAttack());
        P.EquipItem(other);
        Assert.False(P.StartAttack());
        PluginHost.RunFrames(10);
        Assert.True(P.StartAttack());
    }

    [Fact]
    public void CooldownStartedByACancelledTriggerLeavesNoAmmoExceptInGodMode()
    {
        using var host = new PluginHost();
        var (staff, _) = AttackTests.Refusing(3);
        P.EquipItem(staff);
        Assert.True(Attack.HaveAmmo(P, staff));
        P.StartAttack();
        PluginHost.RunFrames(12);
        // The refused trigger still started the 3-second cooldown. It shows as no ammo until god
        // mode lifts it.
        Assert.False(Attack.HaveAmmo(P, staff));
        Assert.False(P.StartAttack());
        P.SetGodMode(true);
        Assert.True(Attack.HaveAmmo(P, staff));
        Assert.True(P.StartAttack());
    }

    [Fact]
    public void SlotsShowTheCooldownOfTheItemInTheirPlace()
    {
        using var host = new PluginHost();
        var inventory = P.GetInventory();
        var blink = Equip("sh_staff_blink");
        // Grid cell (2, 1) is element 10 of the player grid: 1 × 8 + 2. The second staff goes to
        // (3, 0), hotbar slot 3, while the slot at (2, 0) shows nothing.
        inventory.MoveItemToThis(inventory, blink, 2, 1);
        inventory.MoveItemToThis(inventory, inventory.AddItem(blink.m_dropPrefab, 1), 3, 0);
        InventoryGui.instance.Show(null);
        P.StartAttack();
        PluginHost.RunFrames(100);

        var hotbar = Hud.instance.GetComponentInChildren<HotkeyBar>().m_elements.Select(x => x.m_go);
        var grid = InventoryGui.instance.m_playerGrid.m_elements.Select(x => x.m_go);
        var slots = new[] { grid.ElementAt(10), hotbar.ElementAt(3), hotbar.ElementAt(2) }.Select(x => x.GetComponentInChildren<SkyheimCooldownItem>()).ToArray();
        Assert.Equal(new[] { new Vector2i(2, 1), new Vector2i(3, 0), new Vector2i(2, 0) }, slots.Select(x => x.Location));
        Assert.Equal(new[] { "3", "3", "" }, slots.Select(x => x.GetComponentInChildren<Text>().text));
        // After 100 frames about 0.64 of the fill remains, shown as 3 whole seconds.
        Assert.InRange(slots[0].GetComponentInChildren<Image>().fillAmount, 0.63f, 0.65f);
        Assert.Equal(0f, slots[2].GetComponentInChildren<Image>().fillAmount);

        PluginHost.RunFrames(200);
        // 200 frames later the cooldown has run out and the slot clears.
        Assert.Equal(("", 0f), (slots[1].GetComponentInChildren<Text>().text, slots[1].GetComponentInChildren<Image>().fillAmount));
    }

    [Fact]
    public void LongCooldownsAreKeptThroughSaveAndLoadShortOnesAreNot()
    {
        using var host = new PluginHost();
        var invigorate = Equip("sh_rune_invigorate");
        P.StartAttack();
        PluginHost.RunFrames(55);
        var recall = Equip("sh_rune_recall");
        P.StartAttack();
        PluginHost.RunFrames(55);

        var profile = Game.instance.GetPlayerProfile();
        profile.SavePlayerData(P);
        Assert.DoesNotContain(P.m_knownTexts.Keys, x => x.StartsWith("sh_"));
        profile.LoadPlayerData(P);
        Assert.DoesNotContain(P.m_knownTexts.Keys, x => x.StartsWith("sh_"));
        // After the load only the long invigorate cooldown is still there and recall's short one
        // is gone, while neither save nor load leaves an sh_ entry in the known texts.
        Assert.False(Attack.HaveAmmo(P, invigorate));
        Assert.True(Attack.HaveAmmo(P, recall));
    }
}
