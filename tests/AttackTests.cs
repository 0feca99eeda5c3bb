/*
 * Exercises the staff and rune weapons through Player.StartAttack and a fixed count of host
 * frames. Each test checks where the player ends up, which projectile and effect clones appear,
 * the health of spawned foes, stamina, inventory and messages. Equip and Spawn come from
 * PluginHost through the static using; Equip takes an item name and, optionally, a quality and the
 * character to equip. Refusing builds a weapon on the spot whose hook rejects the trigger, and
 * CooldownTests reuses it.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static PluginHost;

// A weapon hook that refuses every trigger and counts the stops it is told of.
public class RefuseTrigger : SkyheimAttack
{
    public int Stops;
    /// <summary>
    /// Refusing the trigger ends the attack with no projectile, and the hook then hears one stop,
    /// as the last test here checks.
    /// </summary>
    public override bool OnAttackTrigger(Player player, Attack attack) => false;
    public override void OnAttackStop(Player player, Attack attack) => Stops++;
}

public class AttackTests
{
    private static Player P => Player.m_localPlayer;

    // A projectile weapon whose drop prefab carries the refusing hook.
    internal static (ItemDrop.ItemData, RefuseTrigger) Refusing(float cooldown)
    {
        var go = new GameObject("sh_test_staff");
        var staff = go.AddComponent<ItemDrop>().m_itemData;
        // The drop prefab is the item's own object, so the cooldown data and the hook added to go
        // are what the item carries.
        staff.m_dropPrefab = go;
        staff.m_shared.m_itemType = ItemDrop.ItemData.ItemType.OneHandedWeapon;
        // A projectile attack with a bare object as its projectile gives the attack something to
        // fire.
        staff.m_shared.m_attack = new Attack { m_attackType = Attack.AttackType.Projectile, m_attackProjectile = new GameObject("bolt") };
        go.AddComponent<SkyheimItemData>().Cooldown = cooldown;
        return (staff, go.AddComponent<RefuseTrigger>());
    }

    /// <summary>
    /// Unity's Instantiate names each copy after the prefab plus "(Clone)". The count includes
    /// earlier instances, so tests take a count before firing.
    /// </summary>
    private static Transform[] Clones(string name) => Object.FindObjectsOfType<Transform>().Where(x => x.name == name + "(Clone)").ToArray();

    [Fact]
    public void BlinkTeleportsAlongTheAimOrShortOfWhatIsInTheWay()
    {
        using var host = new PluginHost();
        Equip("sh_staff_blink", 2);
        Assert.True(P.StartAttack());
        // At quality 2 the blink plays its animation at speed 2.
        Assert.Equal(2f, P.GetComponent<ZSyncAnimation>().m_speed);
        PluginHost.RunFrames(15);
        Assert.Equal(new Vector3(0, 1.5f, 20), P.transform.position);
        // After a 20-unit jump straight ahead, the teleport cooldown is 2 and the timer is 20.
        Assert.Equal((2f, 20f), (P.m_teleportCooldown, P.m_teleportTimer));

        var wall = new GameObject("wall").AddComponent<BoxCollider>();
        wall.transform.position = new Vector3(0, 3, 30);
        wall.size = new Vector3(4, 4, 1);
        // The wall's near face is at z = 29.5 (centre 30, depth 1). The 300 frames let the
        // cooldown run out, and the second jump from z = 20 stops at about 28.5, a unit short of
        // that face.
        PluginHost.RunFrames(300);
        Assert.True(P.StartAttack());
        PluginHost.RunFrames(15);
        Assert.InRange(P.transform.position.z, 28.4f, 28.6f);
    }

    [Fact]
    public void ChainLightningJumpsFromTargetToTarget()
    {
        using var host = new PluginHost();
        var foes = new[] { 0f, 2f, 5f }.Select(x => Spawn(x, 5)).ToArray();
        var staff = Equip("sh_staff_lightning");
        Assert.True(P.StartAttack());
        PluginHost.RunFrames(18);
        // After 18 frames only the first foe has lost 15 health. The jumps to the other two land
        // within the next 12 frames.
        Assert.Equal(new[] { 85f, 100f, 100f }, foes.Select(x => x.GetHealth()));
        PluginHost.RunFrames(12);
        Assert.All(foes, x => Assert.Equal(85f, x.GetHealth()));
        var chain = staff.m_lastProjectile.GetComponentInChildren<LineRenderer>();
        // The line has four points, the start and the three foes, and ends at the last foe hit.
        Assert.Equal(4, chain.positionCount);
        Assert.Equal(foes[2].transform.position, chain.GetPosition(3));
        Assert.Equal(3, Clones("sh_vfx_frost").Length);
        Assert.Equal(1f, P.GetSkills().GetSkill((Skills.SkillType)SkyheimItemData.ESkillType.FireMagic).m_level);
        PluginHost.RunFrames(40);
        // The projectile is gone 40 frames later; a destroyed Unity object tests false.
        Assert.False(staff.m_lastProjectile);
    }

    [Fact]
    public void ChainLightningWithoutTargetInRangeIsRefused()
    {
        using var host = new PluginHost();
        Spawn(0, 5, Character.Faction.Players);
        Spawn(0, 27);
        Equip("sh_staff_lightning");
        // The only character near is friendly and the foe at 27 is out of range, so the attack is
        // refused with a message.
        Assert.False(P.StartAttack());
        Assert.Equal("No target in range", P.m_lastMessage);
    }

    [Fact]
    public void ChainLightningSkipsInvalidTargetsAndStopsAtChainCount()
    {
        using var host = new PluginHost();
        var friend = Spawn(0.5f, 5, Character.Faction.Players);
        var noView = Spawn(1, 5);
        Object.Destroy(noView.GetComponent<ZNetView>());
        var foes = new[] { 0f, 2f, 4f, 6f }.Select(x => Spawn(x, 5)).ToArray();
        Equip("sh_staff_lightning");
        Assert.True(P.StartAttack());
        PluginHost.RunFrames(40);
        // The order is friend, view-less foe, then the four foes. The first two are skipped, three
        // foes are hit, and the fourth is left because the chain count has been reached.
        Assert.Equal(new[] { 100f, 100f, 85f, 85f, 85f, 100f }, foes.Prepend(noView).Prepend(friend).Select(x => x.GetHealth()));
    }

    [Fact]
    public void GlacialSpikeFiresAllItsBurstsWithOffsetsAndEffects()
    {
        using var host = new PluginHost();
        Equip("sh_staff_frost", 4);
        // The start writes the bursts into the running attack: the first use fires 3 + 1 per quality above 1.
        int before = Clones("sh_glacial_spike").Length;
        // Seeding Unity's random makes the offsets repeatable. The six bursts land at distinct x
        // offsets, all within one unit.
        Random.InitState(1);
        P.StartAttack();
        PluginHost.RunFrames(55);
        var offsets = Clones("sh_glacial_spike").Skip(before).Select(x => x.position.x).ToArray();
        Assert.Equal(6, offsets.Distinct().Count());
        Assert.All(offsets, x => Assert.InRange(x, -1f, 1f));
        Assert.Equal(before + 6, Clones("sh_vfx_frost").Length);
        // A staff of another quality fires its own count on its first use.
        Equip("sh_staff_frost", 2);
        before = Clones("sh_glacial_spike").Length;
        P.StartAttack();
        PluginHost.RunFrames(55);
        Assert.Equal(before + 4, Clones("sh_glacial_spike").Length);
    }

    [Fact]
    public void FireStaffBurstGetsARandomOffset()
    {
        using var host = new PluginHost();
        var staff = Equip("sh_staff_fire");
        Random.InitState(3);
        // Drawing once from the same seed predicts the offset of the staff's burst, since that is
        // the first draw after seeding.
        float offset = Random.Range(-0.5f, 0.5f);
        Random.InitState(3);
        P.StartAttack();
        PluginHost.RunFrames(12);
        Assert.Equal(offset, staff.m_lastProjectile.transform.position.x, 4);
    }

    [Fact]
    public void GoodberryConjuresBerriesByQuality()
    {
        using var host = new PluginHost();
        Equip("sh_staff_goodberry", 3);
        P.StartAttack();
        PluginHost.RunFrames(12);
        // Quality 3 gives 3 berries.
        Assert.Equal(3, P.GetInventory().GetItem("$sh_goodberry").m_stack);
    }

    [Fact]
    public void InvigorateGivesStaminaAtOnceAndOverTime()
    {
        using var host = new PluginHost();
        P.UseStamina(100);
        Equip("sh_rune_invigorate", 2);
        P.StartAttack();
        PluginHost.RunFrames(12);
        var effect = (SE_Stats)P.GetSEMan().GetStatusEffect("se_rune_invigorate".GetStableHashCode());
        Assert.Equal((20f, 45f), (effect.m_ttl, effect.m_staminaOverTime));
        Assert.InRange(P.GetStamina(), 25f, 25.1f);
        PluginHost.RunFrames(1100);
        // Stamina goes from about 25 right after the rune to 70 once the 45 over time have been
        // paid in: 25 + 45 = 70.
        Assert.Equal(70f, P.GetStamina(), 2);
    }

    [Fact]
    public void LightIsThrownThenPutOutAndARepeatWithinHalfASecondIsRefused()
    {
        using var host = new PluginHost();
        P.m_eitr = 100;
        var staff = Equip("sh_staff_light");
        Assert.True(P.StartAttack());
        PluginHost.RunFrames(55);
        var light = staff.m_lastProjectile;
        Assert.True(light);
        // The second use puts the light out and is itself refused.
        Assert.False(P.StartAttack());
        Assert.False(light);
        PluginHost.RunFrames(20);
        Assert.False(P.StartAttack());
        PluginHost.RunFrames(6);
        // A new use is still refused 20 frames after the put-out and allowed 6 frames later, so
        // the half-second wait ends between the two.
        Assert.True(P.StartAttack());
    }

    [Fact]
    public void RecallRespawnsAtTheSpawnPointAfterTheDelay()
    {
        using var host = new PluginHost();
        Equip("sh_rune_recall");
        P.transform.position = new Vector3(10, 0, 0);
        Assert.True(P.StartAttack());
        PluginHost.RunFrames(68);
        Assert.Equal(10f, P.transform.position.x);
        // Recall leaves the player in place for 68 frames and has moved them to the spawn point,
        // the origin here, by frame 78.
        PluginHost.RunFrames(10);
        Assert.Equal(Vector3.zero, P.transform.position);
    }

    [Fact]
    public void RecallIsBlockedByAnItemThatCannotTeleport()
    {
        using var host = new PluginHost();
        // Like the game's ores.
        P.GetInventory().AddItem(ZNetScene.instance.GetPrefab("Stone"), 1).m_shared.m_teleportable = false;
        Equip("sh_rune_recall");
        Assert.False(P.StartAttack());
        Assert.Equal("An item prevents you from teleporting.", P.m_lastMessage);
    }

    [Fact]
    public void StatusEffectRuneGivesItsEffectAtTheWeaponsQuality()
    {
        using var host = new PluginHost();
        Equip("sh_rune_barkskin", 2);
        P.StartAttack();
        PluginHost.RunFrames(12);
        // Barkskin at quality 2 raises body armour to 25.
        Assert.Equal(25f, P.GetBodyArmor());
    }

    [Fact]
    public void CreatureAttackIsLeftAlone()
    {
        using var host = new PluginHost();
        var creature = Spawn(5, 0);
        Equip("sh_staff_goodberry", 1, creature);
        Assert.True(creature.StartAttack());
        PluginHost.RunFrames(55);
        // A creature using the staff conjures no berries for the player, and the player's own
        // attack still starts afterwards.
        Assert.Null(P.GetInventory().GetItem("$sh_goodberry"));
        Equip("sh_staff_goodberry");
        Assert.True(P.StartAttack());
    }

    [Fact]
    public void HookRefusingTheTriggerStopsTheAttack()
    {
        using var host = new PluginHost();
        var (staff, hook) = Refusing(0);
        P.EquipItem(staff);
        Assert.True(P.StartAttack());
        PluginHost.RunFrames(12);
        Assert.False(P.InAttack());
        Assert.Null(staff.m_lastProjectile);
        // The hook's refusal leaves no attack running, no projectile and exactly one stop.
        Assert.Equal(1, hook.Stops);
    }
}
