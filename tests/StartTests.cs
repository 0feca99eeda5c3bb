using Xunit;

public class StartTests
{
    [Fact]
    public void PluginPatchesTheGameWhileLoaded()
    {
        using var host = new PluginHost();
        var skills = Player.m_localPlayer.GetSkills();
        Assert.True(skills.IsSkillValid((Skills.SkillType)200));
        host.DestroyPlugins();
        Assert.False(skills.IsSkillValid((Skills.SkillType)200));
    }
}
