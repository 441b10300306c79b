// Stand-in for the game's assembly: Skills (plain, only what Larder calls).
using System.Collections.Generic;
using UnityEngine;

public class Skills
{
    public enum SkillType
    {
        None = 0,
        Run = 1,
        Jump = 2,
        Sneak = 3,
        Swim = 4,
        Fishing = 5,
        Dodge = 6,
        Cooking = 105
    }

    public Dictionary<SkillType, float> m_levels = new Dictionary<SkillType, float>();

    public float GetSkillLevel(SkillType skillType) => m_levels.TryGetValue(skillType, out float level) ? level : 0f;

    public float GetSkillFactor(SkillType skillType) => GetSkillLevel(skillType) / 100f;

    /// <summary>
    /// Adds factor straight to the level, unlike the game's gradual experience gain.
    /// </summary>
    public void RaiseSkill(SkillType skillType, float factor = 1f) =>
        m_levels[skillType] = Mathf.Min(100f, GetSkillLevel(skillType) + factor);
}
