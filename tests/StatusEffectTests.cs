/*
 * Exercises the plug-in's status effects on the local player and on spawned characters: barkskin,
 * heal, windfury, frozen and warmth, plus weapon hit and eitr rules. Effects are added through
 * Add, which looks one up in ObjectDB by the stable hash of its name and passes item level and
 * skill. Time moves only through PluginHost.RunFrames, so each fact lets a counted number of
 * frames pass and then reads health, stamina, speed or effect state. Random.InitState fixes the
 * windfury rolls, so their results are the same on every run.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static PluginHost;

public class StatusEffectTests
{
    private static Player Me => Player.m_localPlayer;
    private static int Hash(string name) => name.GetStableHashCode();
    private static string L(string text) => Localization.instance.Localize(text);

    // As the runes do: the bundle's effect, with the weapon's quality as item level.
    private static StatusEffect Add(Character character, string name, int level = 1, float skill = 0f)
    {
        return character.GetSEMan().AddStatusEffect(ObjectDB.instance.GetStatusEffect(Hash(name)), true, level, skill);
    }

    /// <summary>
    /// Counts scene objects whose name starts with sh_vfx_windfury, that is, the effect windfury
    /// shows while it is active.
    /// </summary>
    private static int WindfuryEffects() => Object.FindObjectsOfType<ZNetView>().Count(x => x.name.StartsWith("sh_vfx_windfury"));

    [Fact]
    public void BarkskinTurnsStaminaIntoArmour()
    {
        using var host = new PluginHost();
        Equip("ArmorBronzeChest");
        var se = Add(Me, "se_rune_barkskin", 2, 50f);
        // Level 2 with skill 50 takes 25% of stamina, so 100 becomes 75, and adds 25 armour on top
        // of the chest's 8 for 90 seconds, which the tooltip shows as 1:30.
        Assert.Equal((75f, 75f, 8f + 25f, 90f), (Me.GetStamina(), Me.GetMaxStamina(), Me.GetBodyArmor(), se.m_ttl));
        Assert.Same(Me.GetComponent<VisEquipment>().m_backShield, se.m_startEffectInstances.Single().transform.parent);
        Assert.Equal("Your skin is hard as bark.\nIncreases armor by <color=orange>25</color>\nReduces stamina by <color=orange>25%</color>\nLasts for <color=orange>1:30</color>",
            L(se.GetTooltipString()));
        Me.GetSEMan().RemoveStatusEffect(Hash("se_rune_barkskin"));
        // Removing the effect must give back both the stamina and the armour.
        Assert.Equal((100f, 8f), (Me.GetMaxStamina(), Me.GetBodyArmor()));
    }

    [Fact]
    public void BarkskinArmourIsCappedAndFallsBackToTheLocalPlayersStamina()
    {
        using var host = new PluginHost();
        // Level 1 with skill 0 gives 20 armour, under the 25 that a quarter of 100 stamina would
        // give.
        Assert.Equal(20f, ((SE_Barkskin)Add(Me, "se_rune_barkskin")).ArmorModifier);
        Assert.Equal(75f, Me.GetStamina());

        Me.m_maxStamina = 60f;
        var dwarf = Spawn(0, 1);
        var se = (SE_Barkskin)Add(dwarf, "se_rune_barkskin", 3);
        // The spawned character's armour is a quarter of the local player's max stamina: 60 gives
        // 15. The player's own stamina stays at 75.
        Assert.Equal(15f, se.ArmorModifier);
        Assert.Same(dwarf.transform, se.m_startEffectInstances.Single().transform.parent);
        Assert.Equal(75f, Me.GetStamina());
    }

    [Fact]
    public void HealHealsItsTotalOverItsDuration()
    {
        using var host = new PluginHost();
        Me.SetHealth(10f);
        var se = Add(Me, "se_rune_heal", 2, 50f);
        // Level 2 with skill 50 heals 67.5 in total, shown rounded as 68, over 6.
        Assert.Equal("You are being healed.\nHeals for <color=orange>68</color> over <color=orange>6</color>", L(se.GetTooltipString()));
        PluginHost.RunFrames(150);
        // 150 frames is expected to be halfway through the duration, so half the total has been
        // healed.
        Assert.Equal(10f + 67.5f / 2f, Me.GetHealth(), 2);
        PluginHost.RunFrames(200);
        Assert.Equal(10f + 67.5f, Me.GetHealth(), 2);
        // After 350 frames the whole amount is healed and the effect has ended by itself.
        Assert.False(Me.GetSEMan().HaveStatusEffect(Hash("se_rune_heal")));
    }

    [Fact]
    public void WindfuryMeleeHitsSometimesStrikeAgain()
    {
        using var host = new PluginHost();
        Random.InitState(7);
        Equip("Club");
        var se = Add(Me, "se_rune_windfury", 5);
        // Level 5 gives a 45% chance.
        Assert.EndsWith("<color=orange>45%</color> chance to strike again", L(se.GetTooltipString()));
        var dwarf = Spawn(0, 1);
        var damage = new List<float>();
        for (int i = 0; i < 20; i++)
        {
            dwarf.SetHealth(100f);
            Me.StartAttack();
            PluginHost.RunFrames(55);
            damage.Add(100f - dwarf.GetHealth());
        }
        // With seed 7, twenty swings must include both a single hit of 12 and a doubled one of 24,
        // and nothing else.
        Assert.Equal(new[] { 12f, 24f }, damage.Distinct().OrderBy(x => x));
        // Only one windfury effect exists while the status is on, however many hits there were,
        // and none once it is removed.
        Assert.Equal(1, WindfuryEffects());
        Me.GetSEMan().RemoveStatusEffect(se.NameHash());
        Assert.Equal(0, WindfuryEffects());
    }

    [Fact]
    public void WindfuryNeverProcsOnRangedHits()
    {
        using var host = new PluginHost();
        Random.InitState(7);
        var staff = Equip("sh_staff_fire");
        Add(Me, "se_rune_windfury", 5);
        var dwarf = Spawn(0, 10);
        Me.StartAttack();
        PluginHost.RunFrames(15);
        var hit = staff.m_lastProjectile.GetComponent<Projectile>().m_hitData;
        // The staff's projectile hit is replayed ten times; each one must take exactly 20, so
        // windfury never doubles a ranged hit.
        for (int i = 0; i < 10; i++)
        {
            dwarf.SetHealth(100f);
            dwarf.Damage(hit);
            Assert.Equal(80f, dwarf.GetHealth());
        }
        Assert.Equal(0, WindfuryEffects());
    }

    [Fact]
    public void FrozenHoldsItsCharacterStill()
    {
        using var host = new PluginHost();
        var dwarf = Spawn(3, 3);
        // The collider is moved up, yet the effect must still sit at the character's own origin.
        dwarf.GetComponent<CapsuleCollider>().center = Vector3.up;
        var se = Add(dwarf, "se_frozen");
        var effect = se.m_startEffectInstances.Single();
        Assert.Equal(0f, dwarf.GetSpeed());
        Assert.Same(dwarf.transform, effect.transform.parent);
        Assert.Equal(Vector3.zero, effect.transform.localPosition);
        PluginHost.RunFrames(110);
        Assert.Equal(dwarf.m_speed, dwarf.GetSpeed());
        // After 110 frames speed is back to normal and the effect object has been destroyed, which
        // Unity's bool test reads as false.
        Assert.False(effect);
    }

    [Fact]
    public void WarmthKeepsRainOffTheLocalPlayer()
    {
        using var host = new PluginHost();
        EnvMan.instance.m_raining = true;
        Add(Me, "se_rune_warmth");
        PluginHost.RunFrames(5);
        Assert.False(Me.GetSEMan().HaveStatusEffect(Hash("Wet")));
    }

    [Fact]
    public void WarmthOnAnotherCharacterLeavesTheLocalPlayerWet()
    {
        using var host = new PluginHost();
        EnvMan.instance.m_raining = true;
        Add(Spawn(0, 1), "se_rune_warmth");
        PluginHost.RunFrames(5);
        // Warmth only shields the character that carries it, so the local player still gets wet in
        // the rain.
        Assert.True(Me.GetSEMan().HaveStatusEffect(Hash("Wet")));
    }

    [Fact]
    public void WetRunsOutElevenTimesAsFastUnderWarmth()
    {
        using var host = new PluginHost();
        var dwarf = Spawn(0, 1);
        dwarf.GetSEMan().AddStatusEffect(Hash("Wet"), true);
        Add(dwarf, "se_rune_warmth");
        // Wet is still on after 250 frames and gone within 25 more.
        PluginHost.RunFrames(250);
        Assert.True(dwarf.GetSEMan().HaveStatusEffect(Hash("Wet")));
        PluginHost.RunFrames(25);
        Assert.False(dwarf.GetSEMan().HaveStatusEffect(Hash("Wet")));
    }

    [Fact]
    public void HitWithAStatusEffectAppliesItFresh()
    {
        using var host = new PluginHost();
        var dwarf = Spawn(0, 1);
        var hit = new HitData { m_statusEffectHash = Hash("se_frozen"), m_itemLevel = 1 };
        hit.SetAttacker(Me);
        dwarf.Damage(hit);
        var first = dwarf.GetSEMan().GetStatusEffect(hit.m_statusEffectHash);
        PluginHost.RunFrames(50);
        dwarf.Damage(hit);
        var second = dwarf.GetSEMan().GetStatusEffect(hit.m_statusEffectHash);
        // A second hit must add a new instance, not refresh the old one: the old one's start
        // effects are cleared and the new one's time begins at 0.
        Assert.NotSame(first, second);
        Assert.Null(first.m_startEffectInstances);
        Assert.Equal(0f, second.m_time);
    }

    [Fact]
    public void BeneficialWeaponHitsCarryNoAttacker()
    {
        using var host = new PluginHost();
        Equip("sh_rune_heal");
        var hit = new HitData();
        hit.SetAttacker(Me);
        // While a beneficial rune is held the hit records no attacker; holding a club it does.
        Assert.Null(hit.GetAttacker());
        Equip("Club");
        hit.SetAttacker(Me);
        Assert.Same(Me, hit.GetAttacker());
    }

    [Fact]
    public void HeldWeaponDrainsEitrEachHudFrame()
    {
        using var host = new PluginHost();
        var staff = Equip("sh_staff_light");
        Me.m_eitr = 10f;
        PluginHost.RunFrames(50);
        // 50 frames drain 1 eitr, which is 0.02 per frame, and the staff stays equipped while eitr
        // remains.
        Assert.Equal(9f, Me.m_eitr, 3);
        Assert.Same(staff, Me.GetCurrentWeapon());
    }

    [Fact]
    public void EitrDrainedToZeroUnequipsTheWeapon()
    {
        using var host = new PluginHost();
        var staff = Equip("sh_staff_light");
        Me.m_eitr = 0.05f;
        PluginHost.RunFrames(10);
        Assert.False(staff.m_equipped);
        Assert.NotSame(staff, Me.GetCurrentWeapon());
        // 0.05 becomes 0.03, then 0.01, then -0.01; at that point the staff is unequipped and no
        // more eitr is drained.
        Assert.Equal(-0.01f, Me.m_eitr, 3);
    }

    [Fact]
    public void WakingItemsAddCooldownAndDrainLinesToTheirDescription()
    {
        using var host = new PluginHost();
        string Description(string name) => Object.Instantiate(ObjectDB.instance.GetItemPrefab(name)).GetComponent<ItemDrop>().m_itemData.m_shared.m_description;
        // Cooldown and drain lines are appended to the localized description; an item with
        // neither, like the fire staff, gets only the trailing newline.
        Assert.Equal(L("$sh_rune_recall_desc") + "\nCooldown: 20s\n", Description("sh_rune_recall"));
        Assert.Equal(L("$sh_staff_light_desc") + "\nDrains 1 eitr per second while held\n", Description("sh_staff_light"));
        Assert.Equal(L("$sh_staff_fire_desc") + "\n", Description("sh_staff_fire"));
    }

    [Fact]
    public void ResetRotationKeepsTheChildUnturned()
    {
        using var host = new PluginHost();
        var fireball = Object.Instantiate(ZNetScene.instance.GetPrefab("sh_fireball"), Vector3.zero, Quaternion.Euler(0f, 90f, 0f));
        PluginHost.RunFrames(1);
        fireball.transform.rotation = Quaternion.Euler(30f, 45f, 0f);
        PluginHost.RunFrames(1);
        // After the parent is turned, one frame must be enough for the flame child to be back at
        // the identity rotation in world space.
        Assert.True(fireball.transform.Find("flame").rotation == Quaternion.identity);
    }
}
