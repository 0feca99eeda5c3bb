/*
 * Checks that the plug-in's Harmony patch of Skills.IsSkillValid works only while the plug-in is
 * loaded, and that removing it leaves a patch by another Harmony owner on the same method in
 * place.
 */
using HarmonyLib;
using Xunit;

public class StartTests
{
    /// <summary>
    /// Counts runs of the other owner's postfix; one call before and one after DestroyPlugins must
    /// make it 2.
    /// </summary>
    private static int s_otherModCalls;
    private static void OtherModPostfix() => s_otherModCalls++;

    [Fact]
    public void PluginPatchesTheGameWhileLoaded()
    {
        using var host = new PluginHost();
        var skills = Player.m_localPlayer.GetSkills();
        // Another mod's patch of the same method stays when the plug-in removes its own.
        var otherMod = new Harmony("other.mod");
        otherMod.Patch(AccessTools.Method(typeof(Skills), nameof(Skills.IsSkillValid)), postfix: new HarmonyMethod(typeof(StartTests), nameof(OtherModPostfix)));
        try
        {
            Assert.True(skills.IsSkillValid((Skills.SkillType)200));
            host.DestroyPlugins();
            Assert.False(skills.IsSkillValid((Skills.SkillType)200));
            Assert.Equal(2, s_otherModCalls);
        }
        finally
        {
            otherMod.UnpatchAll(otherMod.Id);
        }
    }
}
