using System;
using System.Collections.Generic;

namespace ZalraRia.Larder.Exertion;

/// <summary>
/// Creature names that never count as nearby enemies, parsed from a comma-separated list.
/// Entries are trimmed and compared without case against the prefab or the displayed name.
/// </summary>
public sealed class IgnoredCreatures
{
    private readonly HashSet<string> names = new(StringComparer.OrdinalIgnoreCase);

    public IgnoredCreatures(string specification)
    {
        foreach (var part in (specification ?? "").Split(','))
        {
            var name = part.Trim();
            if (name.Length > 0) names.Add(name);
        }
    }

    public bool Contains(string prefabName, string hoverName) =>
        (prefabName != null && names.Contains(prefabName)) ||
        (hoverName != null && names.Contains(hoverName));
}
