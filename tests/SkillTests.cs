/*
 * Checks, through xUnit facts, that the plug-in's extra skill types become known to the game:
 * lookups and validity, the bundle's items that train them, their localized names, the raiseskill
 * and resetskill console commands, and the texts read from skyheim.json. Each fact opens its own
 * PluginHost with using. Facts built with boot: false first show the state before
 * StandInWorld.Boot, then call it to show what loading the player adds. The text facts use
 * WithTexts to swap skyheim.json for one action and then put the original back.
 */
using System.IO;
using System.Linq;
using skyheim;
using Xunit;
using SkillType = Skills.SkillType;

public class SkillTests
{
    /// <summary>
    /// Ids 201 to 203 are the plug-in's extra skills under these names; 200 is checked only by
    /// number in the facts.
    /// </summary>
    private static readonly SkillType Holy = (SkillType)201, Fire = (SkillType)202, Frost = (SkillType)203;
    private static Skills PlayerSkills => Player.m_localPlayer.GetSkills();
    /// <summary>
    /// Latest console output line; the command facts read it right after Type to see what the
    /// command answered.
    /// </summary>
    private static string LastLine => Console.instance.m_lines.Last();

    private static void Type(string line) => Console.instance.RunCommand(line);

    /// <summary>
    /// Loads the profile's data into the local player again, which is when the text facts expect
    /// skyheim.json to be read once more.
    /// </summary>
    private static void LoadPlayer() => Game.instance.GetPlayerProfile().LoadPlayerData(Player.m_localPlayer);

    // Puts the given text (none: no file) in place of the plug-in's skyheim.json while act runs.
    private static void WithTexts(string text, System.Action act)
    {
        // The file sits beside the plug-in's assembly; its text is read first so the finally block
        // can write it back even when act throws or the file was deleted.
        var path = Path.Combine(Path.GetDirectoryName(typeof(SkyheimPlugin).Assembly.Location), "skyheim.json");
        var original = File.ReadAllText(path);
        try
        {
            if (text == null) File.Delete(path);
            else File.WriteAllText(path, text);
            act();
        }
        finally
        {
            File.WriteAllText(path, original);
        }
    }

    [Fact]
    public void PluginSkillsAreKnownToTheGame()
    {
        using var host = new PluginHost();
        var skills = PlayerSkills;
        // Asking twice must give the same definition object, and m_skills must hold it exactly
        // once, so repeated lookups never add duplicates.
        var def = skills.GetSkillDef((SkillType)200);
        Assert.Equal("skill_nature_magic", def.m_icon.name);
        Assert.Same(def, skills.GetSkillDef((SkillType)200));
        Assert.Single(skills.m_skills, x => x == def);
        Assert.All(new[] { 200, 201, 202, 203 }, x => Assert.True(skills.IsSkillValid((SkillType)x)));
        Assert.True(skills.IsSkillValid(SkillType.Swords));
        // 204 is just past the plug-in's ids, so the validity check and the lookup must both treat
        // it as unknown.
        Assert.False(skills.IsSkillValid((SkillType)204));
        Assert.Null(skills.GetSkillDef((SkillType)204));
        Player.m_localPlayer.RaiseSkill(Fire);
        Assert.Equal(1f, skills.GetSkill(Fire).m_level);
    }

    [Fact]
    public void BundleItemsTrainTheirSkill()
    {
        using var host = new PluginHost();
        var fire = ObjectDB.instance.GetItemPrefab("sh_staff_fire").GetComponent<ItemDrop>().m_itemData.m_shared;
        Assert.Equal(Fire, fire.m_skillType);
        // The projectile's Aoe must name the same skill as the staff, so hits made through the
        // projectile also train Fire.
        Assert.Equal(Fire, fire.m_attack.m_attackProjectile.GetComponent<Aoe>().m_skill);
        var frost = ObjectDB.instance.GetItemPrefab("sh_staff_frost").GetComponent<ItemDrop>().m_itemData.m_shared;
        Assert.Equal(Frost, frost.m_attack.m_attackProjectile.GetComponent<Aoe>().m_skill);
        // No projectile: only the item's own skill type.
        Assert.Equal(Holy, ObjectDB.instance.GetItemPrefab("sh_rune_recall").GetComponent<ItemDrop>().m_itemData.m_shared.m_skillType);
    }

    [Fact]
    public void SkillNamesBecomeWordsOnPlayerLoad()
    {
        using var host = new PluginHost(boot: false);
        // With boot: false nothing is loaded yet, so the key comes back unchanged until Boot loads
        // the player.
        Assert.Equal("$skill_200", Localization.instance.Localize("$skill_200"));
        StandInWorld.Boot();
        Assert.Equal("Nature magic", Localization.instance.Localize("$skill_200"));
        Player.m_localPlayer.RaiseSkill(Fire);
        // The skill-up message is stored as a key and becomes words only through Localize.
        Assert.Equal("Skill improved Fire magic: 1", Localization.instance.Localize(Player.m_localPlayer.m_lastMessage));
    }

    [Fact]
    public void RaiseSkillCommandLevelsAPluginSkill()
    {
        using var host = new PluginHost();
        Type("raiseskill firemagic 10");
        Assert.Equal(10f, PlayerSkills.GetSkill(Fire).m_level);
        // The name firemagic resolves to the plug-in's Fire (202), while the game's own FireMagic
        // stays at 0; the player message shows the raw number 202.
        Assert.Equal(0f, PlayerSkills.GetSkill(SkillType.FireMagic).m_level);
        Assert.Equal("Skill firemagic = 10", LastLine);
        Assert.Equal("Skill increased 202: 10", Player.m_localPlayer.m_lastMessage);
    }

    [Fact]
    public void RaiseSkillClampsToTheGameRangeForAnyCase()
    {
        using var host = new PluginHost();
        // Names match in any case: 150 is clamped to 100, and -500 to 0.
        Type("raiseskill FROSTMAGIC 150");
        Assert.Equal("Skill FROSTMAGIC = 100", LastLine);
        Type("raiseskill frostMagic -500");
        Assert.Equal(0f, PlayerSkills.GetSkill(Frost).m_level);
    }

    [Fact]
    public void ResetSkillCommandResetsAPluginSkill()
    {
        using var host = new PluginHost();
        Type("raiseskill holymagic 30");
        Type("resetskill HolyMagic");
        Assert.Equal("Skill HolyMagic reset", LastLine);
        Assert.Equal(0f, PlayerSkills.GetSkill(Holy).m_level);
    }

    [Fact]
    public void UnknownNamesGoOnToTheGamesCommands()
    {
        using var host = new PluginHost();
        // swords is not one of the plug-in's names, so the command goes on to the game's own
        // handling and still sets and resets the skill.
        Type("raiseskill swords 5");
        Assert.Equal(("Skill swords = 5", 5f), (LastLine, PlayerSkills.GetSkill(SkillType.Swords).m_level));
        Type("resetskill swords");
        Assert.Equal(("Skill swords reset", 0f), (LastLine, PlayerSkills.GetSkill(SkillType.Swords).m_level));
    }

    [Fact]
    public void TextsAreAddedOnPlayerLoad()
    {
        using var host = new PluginHost(boot: false);
        Assert.Equal("$sh_staff_fire", SkyheimPlugin.L("$sh_staff_fire"));
        StandInWorld.Boot();
        Assert.Equal("Fire staff", SkyheimPlugin.L("$sh_staff_fire"));
        // L fills the text's placeholders from its arguments in order: 50 goes in the first, and
        // the null argument leaves the second empty.
        Assert.Equal("Heals for <color=orange>50</color> over <color=orange></color>", SkyheimPlugin.L("$sh_se_rune_heal_desc_detailed", 50, null));
    }

    [Fact]
    public void TextsFollowTheSelectedLanguageOrElseEnglish()
    {
        using var host = new PluginHost(boot: false);
        Localization.instance.SetLanguage("German");
        StandInWorld.Boot();
        // German is selected, yet the English word appears as the fallback; once the file has a
        // German entry and the player is loaded again, the German word is used.
        Assert.Equal("Fire staff", SkyheimPlugin.L("$sh_staff_fire"));
        WithTexts("{\"English\": {\"sh_staff_fire\": \"Fire staff\"}, \"German\": {\"sh_staff_fire\": \"Feuerstab\"}}", LoadPlayer);
        Assert.Equal("Feuerstab", SkyheimPlugin.L("$sh_staff_fire"));
    }

    [Fact]
    public void MissingOrBadTextsLeaveTheWordsAsTheyWere()
    {
        using var host = new PluginHost(boot: false);
        // Neither a missing file nor truncated JSON may break loading; in both cases the key is
        // left as it was.
        WithTexts(null, () => StandInWorld.Boot());
        Assert.Equal("$sh_staff_fire", SkyheimPlugin.L("$sh_staff_fire"));
        WithTexts("{\"English\": {\"sh_staff_fire\": \"Fire staff\"", LoadPlayer);
        Assert.Equal("$sh_staff_fire", SkyheimPlugin.L("$sh_staff_fire"));
    }
}
