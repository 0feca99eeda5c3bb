// Stand-in for the game's skills: the player's skill list and levels, and the console's skill cheats.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Skills : MonoBehaviour
{
    public enum SkillType
    {
        None = 0, Swords = 1, Knives = 2, Clubs = 3, Polearms = 4, Spears = 5, Blocking = 6, Axes = 7, Bows = 8,
        FireMagic = 9, FrostMagic = 10, Unarmed = 11, Pickaxes = 12, WoodCutting = 13,
        Jump = 100, Sneak = 101, Run = 102, Swim = 103, All = 999
    }

    [Serializable]
    public class SkillDef
    {
        public SkillType m_skill = SkillType.Swords;
        public Sprite m_icon;
        public string m_description = "";
        public float m_increseStep = 1f;
    }

    public class Skill
    {
        public SkillDef m_info;
        public float m_level;
        public float m_accumulator;

        public Skill(SkillDef info) => m_info = info;

        // Each level takes (level + 1) points of practice.
        public bool Raise(float factor)
        {
            if (m_level >= 100f)
            {
                return false;
            }
            m_accumulator += m_info.m_increseStep * factor;
            if (m_accumulator < m_level + 1f)
            {
                return false;
            }
            m_accumulator = 0f;
            m_level = Mathf.Min(m_level + 1f, 100f);
            return true;
        }
    }

    public List<SkillDef> m_skills = new List<SkillDef>();
    public bool m_useSkillCap;
    public float m_totalSkillCap = 1000f;
    public Player m_player;
    private readonly Dictionary<SkillType, Skill> m_skillData = new Dictionary<SkillType, Skill>();

    private void Awake() => m_player = GetComponent<Player>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public SkillDef GetSkillDef(SkillType type) => m_skills.Find(x => x.m_skill == type);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool IsSkillValid(SkillType type) => Enum.IsDefined(typeof(SkillType), type);

    public Skill GetSkill(SkillType skillType)
    {
        if (!m_skillData.TryGetValue(skillType, out var skill))
        {
            var def = GetSkillDef(skillType);
            if (def == null)
            {
                return null;
            }
            m_skillData[skillType] = skill = new Skill(def);
        }
        return skill;
    }

    public void RaiseSkill(SkillType skillType, float factor = 1f)
    {
        var skill = skillType == SkillType.None ? null : GetSkill(skillType);
        if (skill == null || !skill.Raise(factor))
        {
            return;
        }
        if (m_useSkillCap)
        {
            RebalanceSkills(skillType);
        }
        m_player.Message(MessageHud.MessageType.TopLeft, $"Skill improved $skill_{(int)skillType}: {(int)skill.m_level}", 0, skill.m_info.m_icon);
    }

    public void ResetSkill(SkillType skillType) => m_skillData.Remove(skillType);

    // Over the total cap, the other skills shrink in proportion so the total fits again.
    public void RebalanceSkills(SkillType skillType)
    {
        var kept = GetSkill(skillType);
        float total = m_skillData.Values.Sum(x => x.m_level), others = total - kept.m_level;
        if (total <= m_totalSkillCap || others <= 0f)
        {
            return;
        }
        float factor = Mathf.Max(0f, m_totalSkillCap - kept.m_level) / others;
        foreach (var skill in m_skillData.Values.Where(x => x != kept))
        {
            skill.m_level *= factor;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CheatRaiseSkill(string name, float value)
    {
        var skill = FindSkill(name);
        if (skill == null)
        {
            Console.instance.Print("Skill not found " + name);
            return;
        }
        skill.m_level = Mathf.Clamp(skill.m_level + value, 0f, 100f);
        if (m_useSkillCap)
        {
            RebalanceSkills(skill.m_info.m_skill);
        }
        m_player.Message(MessageHud.MessageType.TopLeft, $"Skill increased {skill.m_info.m_skill}: {(int)skill.m_level}", 0, skill.m_info.m_icon);
        Console.instance.Print($"Skill {name} = {skill.m_level}");
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CheatResetSkill(string name)
    {
        var skill = FindSkill(name);
        if (skill == null)
        {
            Console.instance.Print("Skill not found " + name);
            return;
        }
        ResetSkill(skill.m_info.m_skill);
        Console.instance.Print("Skill " + name + " reset");
    }

    public void Save(ZPackage pkg)
    {
        pkg.Write(m_skillData.Count);
        foreach (var skill in m_skillData.Values)
        {
            pkg.Write((int)skill.m_info.m_skill);
            pkg.Write(skill.m_level);
            pkg.Write(skill.m_accumulator);
        }
    }

    public void Load(ZPackage pkg)
    {
        m_skillData.Clear();
        for (int i = pkg.ReadInt(); i > 0; i--)
        {
            var skill = GetSkill((SkillType)pkg.ReadInt());
            float level = pkg.ReadFloat(), accumulator = pkg.ReadFloat();
            if (skill != null)
            {
                skill.m_level = level;
                skill.m_accumulator = accumulator;
            }
        }
    }

    private Skill FindSkill(string name)
    {
        return Enum.GetValues(typeof(SkillType)).Cast<SkillType>()
            .Where(x => string.Equals(x.ToString(), name, StringComparison.OrdinalIgnoreCase))
            .Select(GetSkill).FirstOrDefault(x => x != null);
    }
}
