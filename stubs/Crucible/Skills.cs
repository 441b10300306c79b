// Working replacement of the companion framework ZalraRia.Cyribex.Crucible (written from Larder's callers): skill gain modifiers, experience scaling, skill pages and icons.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ZalraRia.Cyribex.Crucible;

public enum SkillModifierKind { Multiplier }

public sealed class SkillPageLine
{
    public SkillPageLine(string label, string value)
    {
        Label = label;
        Value = value;
    }

    public string Label { get; }
    public string Value { get; }
}

/// <summary>A live factor on a skill's gain, changed in place; Dispose removes it.</summary>
public sealed class SkillModifier : IDisposable
{
    internal SkillModifier(string productId, Skills.SkillType skill, SkillModifierKind kind, float value)
    {
        ProductId = productId;
        Skill = skill;
        Kind = kind;
        Value = value;
    }

    public string ProductId { get; }
    public Skills.SkillType Skill { get; }
    public SkillModifierKind Kind { get; }
    public float Value { get; set; }

    public void Dispose() => CyribexSkills.Modifiers.Remove(this);
}

public static class CyribexSkills
{
    internal static readonly List<SkillModifier> Modifiers = new();
    private static readonly List<Registered<Func<Player, float, float>>> experience = new();
    private static readonly List<Registered<Func<Player, float, IEnumerable<SkillPageLine>>>> pages = new();
    private static readonly List<Registered<Func<Sprite>>> icons = new();

    public static SkillModifier AddModifier(string productId, Skills.SkillType skill, SkillModifierKind kind, float value)
    {
        var modifier = new SkillModifier(productId, skill, kind, value);
        Modifiers.Add(modifier);
        return modifier;
    }

    /// <summary>scale(player, factor) returns the new gain factor for raises of the skill.</summary>
    public static IDisposable RegisterExperience(string productId, Skills.SkillType skill, Func<Player, float, float> scale) =>
        Registered<Func<Player, float, float>>.Add(experience, productId, skill, scale);

    public static IDisposable RegisterPage(string productId, Skills.SkillType skill, Func<Player, float, IEnumerable<SkillPageLine>> page) =>
        Registered<Func<Player, float, IEnumerable<SkillPageLine>>>.Add(pages, productId, skill, page);

    public static IDisposable RegisterIcon(string productId, Skills.SkillType skill, Func<Sprite> icon) =>
        Registered<Func<Sprite>>.Add(icons, productId, skill, icon);

    /// <summary>The lines a skill page shows for the skill at a level.</summary>
    public static IReadOnlyList<SkillPageLine> PageLines(Player player, Skills.SkillType skill, float level) =>
        pages.Where(p => p.Skill == skill).SelectMany(p => p.Value(player, level) ?? Enumerable.Empty<SkillPageLine>()).ToArray();

    /// <summary>The registered icon for the skill, or null to keep the game's own.</summary>
    public static Sprite Icon(Skills.SkillType skill) =>
        icons.Where(i => i.Skill == skill).Select(i => i.Value()).FirstOrDefault(s => s != null);

    internal static void RaiseSkillPrefix(Player __instance, Skills.SkillType skill, ref float value)
    {
        foreach (var modifier in Modifiers.ToArray())
            if (modifier.Skill == skill && modifier.Kind == SkillModifierKind.Multiplier) value *= modifier.Value;
        foreach (var scaler in experience.ToArray())
            if (scaler.Skill == skill) value = scaler.Value(__instance, value);
    }

    private sealed class Registered<T> : IDisposable
    {
        private List<Registered<T>> list;

        private Registered(List<Registered<T>> list, string productId, Skills.SkillType skill, T value)
        {
            this.list = list;
            ProductId = productId;
            Skill = skill;
            Value = value;
        }

        public string ProductId { get; }
        public Skills.SkillType Skill { get; }
        public T Value { get; }

        internal static Registered<T> Add(List<Registered<T>> list, string productId, Skills.SkillType skill, T value)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));
            var registered = new Registered<T>(list, productId, skill, value);
            list.Add(registered);
            return registered;
        }

        public void Dispose()
        {
            list?.Remove(this);
            list = null;
        }
    }
}
