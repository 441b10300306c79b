using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ZalraRia.Larder.Cooking;

/// <summary>What a station's receipts say about one reserved add.</summary>
public enum StationAddDecision
{
    /// <summary>No receipt yet.</summary>
    None,
    Committed,
    Rejected,
    /// <summary>The history cannot tell: it was pruned past this add, or it is unreadable.</summary>
    Unknown
}

/// <summary>
/// The receipts a cooking station keeps for reserved adds, stored on its ZDO as
/// <c>character,sequence,flag</c> entries joined by ';'. Flag c is committed, r rejected, and f
/// the highest pruned sequence of that character, which keeps older adds Unknown instead of new.
/// Only the last 64 receipts and 64 pruned marks are kept.
/// </summary>
public sealed class StationAddReceipts
{
    private const int Kept = 64;
    private readonly List<(long Character, long Sequence, bool Committed)> receipts = new();
    private readonly List<(long Character, long Sequence)> pruned = new();
    private bool unreadable;

    /// <summary>Empty text is an empty history; malformed text answers Unknown to every check.</summary>
    public static StationAddReceipts Parse(string text)
    {
        var set = new StationAddReceipts();
        if (string.IsNullOrEmpty(text)) return set;
        foreach (var entry in text.Split(';'))
        {
            var fields = entry.Split(',');
            if (fields.Length != 3 ||
                !long.TryParse(fields[0], NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var character) || character == 0L ||
                !long.TryParse(fields[1], NumberStyles.None, CultureInfo.InvariantCulture, out var sequence) || sequence <= 0L)
                return new StationAddReceipts { unreadable = true };
            if (fields[2] == "f") set.pruned.Add((character, sequence));
            else if (fields[2] is "c" or "r") set.receipts.Add((character, sequence, fields[2] == "c"));
            else return new StationAddReceipts { unreadable = true };
        }
        return set.receipts.Count > Kept || set.pruned.Count > Kept ? new StationAddReceipts { unreadable = true } : set;
    }

    public StationAddDecision Check(long character, long sequence)
    {
        if (unreadable) return StationAddDecision.Unknown;
        foreach (var receipt in receipts)
            if (receipt.Character == character && receipt.Sequence == sequence)
                return receipt.Committed ? StationAddDecision.Committed : StationAddDecision.Rejected;
        foreach (var mark in pruned)
            if (mark.Character == character && sequence <= mark.Sequence) return StationAddDecision.Unknown;
        return StationAddDecision.None;
    }

    /// <summary>
    /// Adds or replaces the receipt for the pair, drops the oldest ones beyond the limit, and
    /// returns the text to store.
    /// </summary>
    public string Record(long character, long sequence, bool committed)
    {
        receipts.RemoveAll(r => r.Character == character && r.Sequence == sequence);
        receipts.Add((character, sequence, committed));
        while (receipts.Count > Kept)
        {
            var oldest = receipts[0];
            receipts.RemoveAt(0);
            int index = pruned.FindIndex(m => m.Character == oldest.Character);
            long highest = oldest.Sequence;
            if (index >= 0) { highest = Math.Max(highest, pruned[index].Sequence); pruned.RemoveAt(index); }
            pruned.Add((oldest.Character, highest));
            if (pruned.Count > Kept) pruned.RemoveAt(0);
        }
        return string.Join(";", pruned.Select(m => Entry(m.Character, m.Sequence, "f"))
            .Concat(receipts.Select(r => Entry(r.Character, r.Sequence, r.Committed ? "c" : "r"))));
    }

    private static string Entry(long character, long sequence, string flag) =>
        character.ToString(CultureInfo.InvariantCulture) + "," + sequence.ToString(CultureInfo.InvariantCulture) + "," + flag;
}
