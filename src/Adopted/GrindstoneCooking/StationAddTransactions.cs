/*
 * Moves one unit of an item from the local player's inventory into an escrow record in the
 * character's custom data, saves the character, and only then asks the cooking station's owner by
 * RPC to place it. The owner answers from receipts and a single in-flight attempt stored on the
 * station's ZDO, then replies with a result RPC. On rejection the escrowed unit is returned to the
 * inventory. On acceptance the record moves to a hold list, which a later session drops once the
 * station's receipts show the commit. Tick polls every two seconds to resume any step after failed
 * saves, restarts, unloaded stations or world changes, using session sets that NoteSession resets
 * whenever the local Player object changes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using HarmonyLib;
using UnityEngine;

namespace ZalraRia.Larder.Runtime.Adopted.GrindstoneCooking {
internal static class StationAddTransactions {
    /// <summary>
    /// Both RPC names are registered on every cooking station's view. Begin and Recover send the
    /// first, and the station owner answers with the second.
    /// </summary>
    private const string AddRpc = "larder_AddReserved_v1";
    private const string ResultRpc = "larder_AddReservedResult_v1";
    /// <summary>
    /// These keys live in the player's custom data and so are saved with the character: the active
    /// escrow, its hash-protected backup, the last used sequence, escrows set aside, and accepted
    /// escrows kept as holds.
    /// </summary>
    private const string EscrowKey = "larder.stationEscrow.v1";
    private const string EscrowBackupKey = "larder.stationEscrow.backup.v1";
    private const string SequenceKey = "larder.stationSequence.v1";
    private const string ParkedKey = "larder.stationEscrow.parked.v1";
    private const string HoldKey = "larder.stationHold.v1";
    /// <summary>
    /// These two keys live on the station's ZDO: the serialized receipt set, and the one attempt
    /// the owner is currently applying.
    /// </summary>
    private const string ReceiptsKey = "larder_add_receipts_v1";
    private const string AttemptKey = "larder_add_attempt_v1";
    /// <summary>
    /// Upper bound on entries in a saved escrow list; LoadMany treats a larger or negative count as
    /// corrupt.
    /// </summary>
    private const int ManyLimit = 256;
    private static Harmony transport;
    private static float nextPoll;
    private static Player sessionPlayer;
    /// <summary>
    /// Sequences of escrows that Begin created in the current session; when accepted, these become
    /// holds rather than being cleared.
    /// </summary>
    private static readonly HashSet<long> created = new HashSet<long>();
    /// <summary>
    /// Escrows this session did not create but re-sent from Recover; like created ones, a committed
    /// answer for them becomes a hold.
    /// </summary>
    private static readonly HashSet<long> awaitingProof = new HashSet<long>();
    /// <summary>
    /// Sequences that CommitProven has cleared, consulted by Result.
    /// </summary>
    private static readonly HashSet<long> proven = new HashSet<long>();
    /// <summary>
    /// Sequences whose escrow is in custom data but not yet written by Persist; sending waits until
    /// they leave this set.
    /// </summary>
    private static readonly HashSet<long> unsaved = new HashSet<long>();
    /// <summary>
    /// Hold sequences present when the session started. ReconcileHolds settles only these, so holds
    /// made in this session wait for the next one.
    /// </summary>
    private static readonly HashSet<long> holdsAtLoad = new HashSet<long>();

    /// <summary>
    /// One reserved unit: the world and character it belongs to, its per-character sequence, the
    /// target station, the unit serialized as a one-slot inventory in base64, and the cook level
    /// sent with it. Save and Load use the same field order. Load throws on a zero character, a
    /// non-positive sequence or an empty item, which SetActive relies on to refuse unrecoverable
    /// records.
    /// </summary>
    private sealed class Escrow {
        internal long World, Character, Sequence;
        internal ZDOID Station;
        internal string Item;
        internal float Level;
        internal bool Rejected;
        internal string Save() {
            var p = new ZPackage();
            p.Write(World); p.Write(Character); p.Write(Sequence); p.Write(Station); p.Write(Item); p.Write(Level); p.Write(Rejected);
            return p.GetBase64();
        }
        internal static Escrow Load(string value) {
            var p = new ZPackage(value);
            var e = new Escrow { World = p.ReadLong(), Character = p.ReadLong(), Sequence = p.ReadLong(), Station = p.ReadZDOID(), Item = p.ReadString(), Level = p.ReadSingle(), Rejected = p.ReadBool() };
            if (e.Character == 0L || e.Sequence <= 0L || string.IsNullOrEmpty(e.Item)) throw new System.FormatException("Invalid station-add escrow.");
            return e;
        }
    }
    /// <summary>
    /// The owner-side record of the add being applied for one character and sequence. Rejected
    /// marks an attempt whose receipt write failed, so later Receive calls and TryDecision treat it
    /// as a rejection.
    /// </summary>
    private sealed class Attempt {
        internal long Character, Sequence; internal bool Rejected;
        internal string Save() {
            var p = new ZPackage();
            p.Write(Character); p.Write(Sequence); p.Write(Rejected);
            return p.GetBase64();
        }
        internal static Attempt Load(string value) {
            var p = new ZPackage(value);
            var a = new Attempt { Character = p.ReadLong(), Sequence = p.ReadLong(), Rejected = p.ReadBool() };
            if (a.Character == 0L || a.Sequence <= 0L) throw new System.FormatException("Invalid station-add attempt.");
            return a;
        }
    }

    /// <summary>
    /// Registers the RPCs on each cooking station as it wakes, so stations created after Initialize
    /// are covered too.
    /// </summary>
    [HarmonyPatch(typeof(CookingStation), "Awake")]
    private sealed class Register {
        [HarmonyPostfix]
        private static void Postfix(CookingStation __instance) {
            RegisterOn(__instance);
        }
    }

    /// <summary>
    /// Patches only the Register class, then covers stations that already exist, since their Awake
    /// has already run.
    /// </summary>
    internal static void Initialize() {
        transport = new Harmony("com.cyribex.larder.cooking.transactions");
        transport.CreateClassProcessor(typeof(Register)).Patch();
        foreach (var station in UnityEngine.Object.FindObjectsOfType<CookingStation>()) RegisterOn(station);
    }
    /// <summary>
    /// Resets all static state so a later Initialize starts a fresh session.
    /// </summary>
    internal static void Shutdown() {
        transport?.UnpatchSelf(); transport = null; nextPoll = 0; sessionPlayer = null;
        created.Clear(); awaitingProof.Clear(); proven.Clear(); unsaved.Clear(); holdsAtLoad.Clear();
    }
    /// <summary>
    /// Only cooking-skill stations with a valid view get handlers. The check on the add RPC's hash
    /// means repeated calls from Awake, Initialize and Recover register only once.
    /// </summary>
    private static void RegisterOn(CookingStation station) {
        if (station == null || station.m_skill != Skills.SkillType.Cooking) return;
        var view = station.m_nview;
        if (view == null || !view.IsValid() || view.m_functions.ContainsKey(AddRpc.GetStableHashCode())) return;
        view.Register<ZPackage>(AddRpc, (sender, p) => NativeCooking.Run("reserved station add", () => Receive(station, sender, p)));
        view.Register<ZPackage>(ResultRpc, (sender, p) => NativeCooking.Run("station add result", () => Result(station, sender, p)));
        NativeCooking.RememberRpc(view, AddRpc); NativeCooking.RememberRpc(view, ResultRpc);
    }
    /// <summary>
    /// True only for the owned, valid local player while a world is loaded; every entry point that
    /// touches custom data checks this first.
    /// </summary>
    private static bool Local(Player player) {
        return player != null && player == Player.m_localPlayer && player.m_nview != null && player.m_nview.IsValid() && player.m_nview.IsOwner() && ZNet.instance != null && ZNet.instance.GetWorld() != null;
    }
    /// <summary>
    /// Returns false without changing anything unless the user is the live local player and the
    /// stack is still in that player's inventory.
    /// </summary>
    internal static bool Begin(CookingStation station, Humanoid user, ItemDrop.ItemData item) {
        if (!(user is Player player) || !Local(player) || player.IsDead() || player.GetPlayerID() == 0L || item == null || item.m_stack < 1 || !player.GetInventory().ContainsItem(item)) return false;
        // Settles foreign, unloaded or parked escrows first. If one is then active, this add is
        // refused, so at most one escrow is in flight per character.
        NoteSession(player); ParkForeign(player); ParkIfStationUnloaded(player); ActivateParked(player);
        if (player.m_customData.ContainsKey(EscrowKey)) return false;
        // The character's completed progression lives in local custom data (mirrored to the
        // save file), so the next sequence survives a restart and a backwards clock.
        long sequence = 0L;
        // A missing key starts at 0; an unparsable one refuses the add rather than risk reusing a
        // sequence. Example: a saved "41" gives escrow sequence 42, and the key becomes "42".
        if (player.m_customData.TryGetValue(SequenceKey, out var savedSequence) && !long.TryParse(savedSequence, NumberStyles.None, CultureInfo.InvariantCulture, out sequence)) return false;
        // Refuses rather than overflow the next sequence past long.MaxValue.
        if (sequence < 0L || sequence == long.MaxValue) return false;
        // Only one unit is escrowed. The copy is placed at slot (0,0) so it fits the one-by-one
        // inventory used to serialize it.
        var clone = item.Clone(); clone.m_stack = 1; clone.m_gridPos = new Vector2i(0, 0);
        var held = new Inventory("Larder escrow", null, 1, 1);
        held.m_inventory.Add(clone);
        var package = new ZPackage(); held.Save(package);
        var escrow = new Escrow { World = ZNet.instance.GetWorldUID(), Character = player.GetPlayerID(), Sequence = sequence + 1L, Station = station.m_nview.GetZDO().m_uid, Item = package.GetBase64(), Level = CookLevel.Local() };
        created.Add(escrow.Sequence); unsaved.Add(escrow.Sequence);
        // The sequence advances and the escrow is recorded before the unit leaves the inventory,
        // so the character is saved with both changes together.
        player.m_customData[SequenceKey] = escrow.Sequence.ToString(CultureInfo.InvariantCulture);
        SetActive(player, escrow);
        // Removes the unit from the real stack; the whole item entry goes when the stack reaches
        // zero.
        var inv = player.GetInventory(); item.m_stack--; if (item.m_stack == 0) inv.m_inventory.Remove(item);
        try { inv.Changed(false, false); } catch (Exception e) { NativeCooking.Report("Escrow inventory notification: " + e.Message); }
        // Sending waits until the character save succeeds, so the owner never places a unit whose
        // escrow could be lost on restart. If saving fails here, Recover retries the save and then
        // sends.
        if (Persist(player)) unsaved.Remove(escrow.Sequence);
        if (!unsaved.Contains(escrow.Sequence)) Send(station, escrow);
        return true;
    }

    /// <summary>
    /// Throttled to once every two seconds of real time, and only while a valid local player
    /// exists.
    /// </summary>
    internal static void Tick() {
        if (Time.realtimeSinceStartup < nextPoll) return;
        nextPoll = Time.realtimeSinceStartup + 2f;
        var player = Player.m_localPlayer;
        if (!Local(player)) return;
        NativeCooking.Run("station escrow recovery", () => Recover(player));
    }
    /// <summary>
    /// Detects a new Player object by reference, clears all session sets, then records which holds
    /// existed at load. If the hold list cannot be read, no holds are reconciled this session.
    /// </summary>
    private static void NoteSession(Player player) {
        if ((object)sessionPlayer == player) return;
        sessionPlayer = player;
        created.Clear(); awaitingProof.Clear(); proven.Clear(); unsaved.Clear(); holdsAtLoad.Clear();
        var held = LoadMany(player, HoldKey);
        if (held == null) return;
        foreach (var h in held) {
            holdsAtLoad.Add(h.Sequence);
        }
    }
    /// <summary>
    /// Order matters: escrows for another world or an unloaded station are parked before a parked
    /// one is activated, and only then is the active escrow checked against its station.
    /// </summary>
    private static void Recover(Player player) {
        NoteSession(player); ParkForeign(player); ParkIfStationUnloaded(player); ActivateParked(player);
        ReconcileHolds(player);
        if (!TryLoadActive(player, out var escrow)) return;
        if (escrow.Character != player.GetPlayerID() || escrow.World != ZNet.instance.GetWorldUID()) return;
        // An escrow that Begin could not save is persisted here before anything is sent or
        // settled.
        if (unsaved.Contains(escrow.Sequence)) {
            if (!Persist(player)) return;
            unsaved.Remove(escrow.Sequence);
        }
        // A rejected escrow needs no station; it only waits for a free inventory slot.
        if (escrow.Rejected) { FinishReject(player, escrow); return; }
        var station = Find(escrow.Station);
        if (station == null) return;
        if (!TryDecision(station, escrow, out var decision)) return;
        // Committed escrows created or re-sent in this session become holds. An escrow from an
        // earlier session whose station shows a commit is simply cleared.
        if (decision == ZalraRia.Larder.Cooking.StationAddDecision.Committed) {
            if (created.Contains(escrow.Sequence) || awaitingProof.Contains(escrow.Sequence)) RememberHold(player, escrow);
            else CommitProven(player, escrow);
            return;
        }
        // Unknown leaves the escrow as it is until a later poll.
        if (decision == ZalraRia.Larder.Cooking.StationAddDecision.Unknown) return;
        if (decision == ZalraRia.Larder.Cooking.StationAddDecision.Rejected) { escrow.Rejected = true; FinishReject(player, escrow); return; }
        // Known remote or recovered reservations get one result-correlated owner decision.
        if (!created.Contains(escrow.Sequence)) awaitingProof.Add(escrow.Sequence);
        // RegisterOn makes sure the station can carry the reply, then the same escrow is re-sent.
        // Receive answers repeats from its receipts, so a re-send never places a second unit.
        RegisterOn(station); Send(station, escrow);
    }
    /// <summary>
    /// Marks the sequence proven, removes both active copies and any hold with the same identity,
    /// then saves once.
    /// </summary>
    private static void CommitProven(Player player, Escrow escrow) {
        proven.Add(escrow.Sequence);
        ClearActive(player); DropHold(player, escrow);
        Persist(player);
    }
    /// <summary>
    /// Moves the active escrow into the hold list, skipping a duplicate identity. If the list
    /// cannot be read, nothing changes and the escrow stays active. Saves only when the list grew
    /// or an active record was removed.
    /// </summary>
    private static void RememberHold(Player player, Escrow escrow) {
        var held = LoadMany(player, HoldKey); if (held == null) return;
        bool added = !held.Exists(h => h.World == escrow.World && h.Character == escrow.Character && h.Sequence == escrow.Sequence);
        if (added) held.Add(escrow);
        player.m_customData[HoldKey] = SaveMany(held);
        bool cleared = ClearActive(player);
        if (added || cleared) Persist(player);
    }
    /// <summary>
    /// Removes matching holds from custom data without saving; the caller persists. The key is
    /// deleted rather than left as an empty list.
    /// </summary>
    private static void DropHold(Player player, Escrow escrow) {
        var held = LoadMany(player, HoldKey);
        if (held == null || held.RemoveAll(h => h.World == escrow.World && h.Character == escrow.Character && h.Sequence == escrow.Sequence) == 0) return;
        if (held.Count == 0) player.m_customData.Remove(HoldKey);
        else player.m_customData[HoldKey] = SaveMany(held);
    }
    /// <summary>
    /// Writes the rejected flag into the active record first, so a restart before the unit is
    /// returned still knows the answer. TryGive clears the active record as its commit step, and
    /// the character is saved if either write changed anything. With no free slot, the record waits
    /// for the next poll.
    /// </summary>
    private static void FinishReject(Player player, Escrow escrow) {
        var saved = escrow.Save();
        bool changed = !player.m_customData.TryGetValue(EscrowKey, out var current) || current != saved;
        SetActive(player, escrow);
        if (TryGive(player, escrow, () => ClearActive(player))) changed = true;
        if (changed) Persist(player);
    }
    /// <summary>
    /// An active escrow for this character in a different world is set aside rather than checked
    /// against stations in this one.
    /// </summary>
    private static void ParkForeign(Player player) {
        if (!TryLoadActive(player, out var escrow) || escrow.Character != player.GetPlayerID() || escrow.World == ZNet.instance.GetWorldUID()) return;
        Park(player, escrow);
    }
    // An unloaded station is not a finished cook. Park that identity once, then stop
    // polling it until its station loads again; never re-submit or drop it from here.
    private static void ParkIfStationUnloaded(Player player) {
        // Rejected escrows stay active here because FinishReject needs no station.
        if (ZNetScene.instance == null || !TryLoadActive(player, out var escrow) || escrow.Rejected) return;
        if (escrow.World != ZNet.instance.GetWorldUID() || escrow.Character != player.GetPlayerID()) return;
        if (Find(escrow.Station) != null) return;
        Park(player, escrow);
    }
    /// <summary>
    /// Replaces any parked entry with the same identity, so parking twice keeps one copy, then
    /// clears the active record and saves. An unreadable parked list stops this before the active
    /// record is touched.
    /// </summary>
    private static void Park(Player player, Escrow escrow) {
        var parked = LoadMany(player, ParkedKey); if (parked == null) return;
        parked.RemoveAll(e => e.World == escrow.World && e.Character == escrow.Character && e.Sequence == escrow.Sequence);
        parked.Add(escrow);
        player.m_customData[ParkedKey] = SaveMany(parked);
        ClearActive(player);
        Persist(player);
    }
    /// <summary>
    /// Runs only with no active escrow. It picks the first parked entry for this world and
    /// character that can progress: one already rejected, or one whose station is now loaded.
    /// </summary>
    private static void ActivateParked(Player player) {
        if (player.m_customData.ContainsKey(EscrowKey)) return;
        var parked = LoadMany(player, ParkedKey);
        if (parked == null || parked.Count == 0) return;
        var world = ZNet.instance.GetWorldUID(); var character = player.GetPlayerID();
        int index = parked.FindIndex(e => e.World == world && e.Character == character && (e.Rejected || Find(e.Station) != null));
        if (index < 0) return;
        var escrow = parked[index]; parked.RemoveAt(index);
        SetActive(player, escrow);
        if (parked.Count == 0) player.m_customData.Remove(ParkedKey); else player.m_customData[ParkedKey] = SaveMany(parked);
        Persist(player);
    }
    // A hold left by a previous session is dropped once its station proves it committed,
    // and its item is returned only when the station shows it was not. Unproven or
    // unavailable holds stay on the character.
    private static void ReconcileHolds(Player player) {
        if (!player.m_customData.ContainsKey(HoldKey)) return;
        var held = LoadMany(player, HoldKey); if (held == null) return;
        var world = ZNet.instance.GetWorldUID(); var character = player.GetPlayerID(); bool changed = false;
        // Iterates backwards so RemoveAt never shifts an entry not yet visited.
        for (int i = held.Count - 1; i >= 0; i--) {
            // Holds from other worlds or characters, or holds made in this session, are skipped.
            var h = held[i]; if (h.World != world || h.Character != character || !holdsAtLoad.Contains(h.Sequence)) continue;
            var station = Find(h.Station);
            if (station == null || !TryDecision(station, h, out var decision)) continue;
            if (decision == ZalraRia.Larder.Cooking.StationAddDecision.Committed) { held.RemoveAt(i); changed = true; continue; }
            if (decision == ZalraRia.Larder.Cooking.StationAddDecision.Unknown) continue;
            // Any answer other than Committed or Unknown, including no receipt at all, returns the
            // unit. The commit passed to TryGive writes the list without this entry, so the
            // returned unit and the removed hold reach custom data together.
            var before = new List<Escrow>(held); before.RemoveAt(i);
            var saved = before.Count == 0 ? null : SaveMany(before);
            if (TryGive(player, h, () => { if (saved == null) player.m_customData.Remove(HoldKey); else player.m_customData[HoldKey] = saved; })) { held.RemoveAt(i); changed = true; }
        }
        // Nothing is saved when no hold was settled.
        if (!changed) return;
        if (held.Count == 0) player.m_customData.Remove(HoldKey);
        else player.m_customData[HoldKey] = SaveMany(held);
        Persist(player);
    }
    /// <summary>
    /// Returns false only if no active record exists or neither copy parses.
    /// </summary>
    private static bool TryLoadActive(Player player, out Escrow escrow) {
        escrow = null;
        if (!player.m_customData.TryGetValue(EscrowKey, out var saved)) return false;
        // The live inline record and its integrity-validated backup normally agree.
        // When they differ, the healthy restart copy is the best-known committed escrow;
        // it is never deleted, and a bad primary is restored before parsing.
        bool backupOk = TryLoadBackup(player, out var backup, out var restored);
        if (backupOk && backup != saved) {
            NativeCooking.Report("Escrow active record differed from its validated backup; backup restored.");
            player.m_customData[EscrowKey] = backup;
            Persist(player);
            escrow = restored;
            return true;
        }
        try {
            escrow = Escrow.Load(saved);
            // A missing or corrupt backup is rebuilt from a primary that parsed, then saved at
            // once.
            if (!backupOk) {
                player.m_customData[EscrowBackupKey] = Protect(saved);
                Persist(player);
            }
            return true;
        } catch (Exception e) { NativeCooking.Report("Escrow load: " + e.Message); return false; }
    }
    private static void SetActive(Player player, Escrow escrow) {
        var saved = escrow.Save();
        // The backup is another copy of the same value; never persist one together
        // with a value that could not be recovered after a restart.
        Escrow.Load(saved);
        player.m_customData[EscrowKey] = saved;
        // Nothing is saved here; callers follow with Persist.
        player.m_customData[EscrowBackupKey] = Protect(saved);
    }
    /// <summary>
    /// The non-short-circuit | removes both keys even when the first existed; the result is true if
    /// either was present.
    /// </summary>
    private static bool ClearActive(Player player) {
        bool had = player.m_customData.Remove(EscrowKey);
        return player.m_customData.Remove(EscrowBackupKey) | had;
    }
    /// <summary>
    /// Prefixes the value with the uppercase hex SHA-256 of its UTF-8 bytes, 64 characters, and a
    /// colon.
    /// </summary>
    private static string Protect(string saved) {
        using (var hash = SHA256.Create()) {
            return BitConverter.ToString(hash.ComputeHash(Encoding.UTF8.GetBytes(saved))).Replace("-", "") + ":" + saved;
        }
    }
    private static bool TryLoadBackup(Player player, out string saved, out Escrow escrow) {
        saved = null; escrow = null;
        if (!player.m_customData.TryGetValue(EscrowBackupKey, out var protectedValue)) return false;
        var split = protectedValue.IndexOf(':');
        // The hash is 64 hex digits, so the colon must be at index 64. Base64 text has no colon,
        // so the first colon found is the separator.
        if (split != 64) return false;
        var value = protectedValue.Substring(split + 1);
        // The stored hash must match one recomputed from the value, ignoring case, before the
        // value is parsed.
        if (!string.Equals(protectedValue.Substring(0, split), Protect(value).Substring(0, split), StringComparison.OrdinalIgnoreCase)) return false;
        try { escrow = Escrow.Load(value); saved = value; return true; }
        catch (Exception e) { NativeCooking.Report("Escrow backup: " + e.Message); return false; }
    }
    /// <summary>
    /// A missing or empty key reads as an empty list, but a corrupt one yields null. Every caller
    /// treats null as a signal to leave the list alone, so a damaged list is never overwritten.
    /// </summary>
    private static List<Escrow> LoadMany(Player player, string key) {
        if (!player.m_customData.TryGetValue(key, out var saved) || string.IsNullOrEmpty(saved)) return new List<Escrow>();
        try {
            var p = new ZPackage(saved); int count = p.ReadInt();
            if (count < 0 || count > ManyLimit) return null;
            var list = new List<Escrow>(count);
            for (int i = 0; i < count; i++) list.Add(Escrow.Load(p.ReadString()));
            return list;
        } catch (Exception e) { NativeCooking.Report("Escrow list: " + e.Message); return null; }
    }
    /// <summary>
    /// This is the format LoadMany reads: an int count, then each escrow's own base64 string.
    /// </summary>
    private static string SaveMany(List<Escrow> items) {
        var p = new ZPackage(); p.Write(items.Count);
        foreach (var item in items) p.Write(item.Save());
        return p.GetBase64();
    }
    /// <summary>
    /// Writes the player's data into the current game profile and saves it, but only when that
    /// profile belongs to this player. Returns the save's result, or false on any exception.
    /// </summary>
    private static bool Persist(Player player) {
        try {
            var game = Game.instance;
            var profile = game ? game.GetPlayerProfile() : null;
            if (profile == null || profile.GetPlayerID() != player.GetPlayerID()) return false;
            profile.SavePlayerData(player);
            return profile.Save();
        } catch (Exception e) { NativeCooking.Report("Escrow character save: " + e.Message); return false; }
    }
    /// <summary>
    /// Returns the station only while it is instantiated in this scene with a valid view; null
    /// means it is unloaded or gone.
    /// </summary>
    private static CookingStation Find(ZDOID stationId) {
        var instance = ZNetScene.instance == null ? null : ZNetScene.instance.FindInstance(stationId);
        var station = instance == null ? null : instance.GetComponent<CookingStation>();
        return station != null && station.m_nview != null && station.m_nview.IsValid() ? station : null;
    }
    /// <summary>
    /// Returns true with a decision the caller can act on. Returns false while the data cannot be
    /// read, or while an unrejected attempt for this exact escrow is still in progress on the
    /// station.
    /// </summary>
    private static bool TryDecision(CookingStation station, Escrow escrow, out ZalraRia.Larder.Cooking.StationAddDecision decision) {
        decision = default(ZalraRia.Larder.Cooking.StationAddDecision);
        try {
            var zdo = station.m_nview.GetZDO(); if (zdo == null) return false;
            var records = zdo.GetString(ReceiptsKey, "");
            decision = ZalraRia.Larder.Cooking.StationAddReceipts.Parse(records).Check(escrow.Character, escrow.Sequence);
            var value = zdo.GetString(AttemptKey, ""); if (string.IsNullOrEmpty(value)) return true;
            var attempt = Attempt.Load(value);
            // Another escrow's attempt says nothing about this one.
            if (attempt.Character != escrow.Character || attempt.Sequence != escrow.Sequence) return true;
            if (decision == ZalraRia.Larder.Cooking.StationAddDecision.Committed || decision == ZalraRia.Larder.Cooking.StationAddDecision.Rejected) return true;
            // A live/recovered attempt is not an absence or a receipt: hold escrow until its
            // exact missing or rejected result arrives.
            if (!attempt.Rejected) return false;
            decision = ZalraRia.Larder.Cooking.StationAddDecision.Rejected; return true;
        } catch (Exception e) { NativeCooking.Report("Escrow receipt: " + e.Message); return false; }
    }

    /// <summary>
    /// Returns false without side effects when the player is dead, the inventory is full or the
    /// unit cannot be rebuilt. The commit action removes the record that held the unit; if it
    /// throws, the unit is taken back out, so the inventory and the record never both keep it.
    /// </summary>
    private static bool TryGive(Player player, Escrow escrow, System.Action commit) {
        if (player.IsDead()) return false;
        var inv = player.GetInventory(); var slot = inv.FindEmptySlot(false); if (slot.x < 0) return false;
        var held = ReadItem(escrow); if (held == null) return false;
        var item = held.m_inventory[0]; item.m_gridPos = slot;
        inv.m_inventory.Add(item);
        try { commit(); } catch { inv.m_inventory.Remove(item); throw; }
        try { inv.Changed(false, false); } catch (Exception e) { NativeCooking.Report("Escrow inventory notification: " + e.Message); }
        return true;
    }
    /// <summary>
    /// The station receives only identity, the prefab name, the cheated flag and the cook level, in
    /// the order Receive reads them; the serialized unit itself stays in the escrow.
    /// </summary>
    private static void Send(CookingStation station, Escrow escrow) {
        var held = ReadItem(escrow); if (held == null) return;
        var item = held.m_inventory[0]; var package = new ZPackage();
        package.Write(escrow.World); package.Write(escrow.Character); package.Write(escrow.Sequence);
        package.Write(item.m_dropPrefab.name); package.Write(item.m_cheated); package.Write(escrow.Level);
        station.m_nview.InvokeRPC(AddRpc, package);
    }
    /// <summary>
    /// Needs ObjectDB to rebuild the item. Returns null for anything other than exactly one item
    /// with a stack of one, so a damaged record never sends or returns more than one unit.
    /// </summary>
    private static Inventory ReadItem(Escrow escrow) {
        if (ObjectDB.instance == null) return null;
        var held = new Inventory("Larder escrow", null, 1, 1);
        held.Load(new ZPackage(escrow.Item));
        if (held.m_inventory.Count != 1 || held.m_inventory[0].m_stack != 1) return null;
        return held;
    }
    /// <summary>
    /// Runs only on the station owner. Repeated requests get the answer already recorded, an
    /// unfinished attempt blocks new ones, and a receipt is written before the sender is told the
    /// result.
    /// </summary>
    private static void Receive(CookingStation station, long sender, ZPackage p) {
        var view = station.m_nview;
        if (!view.IsValid() || !view.IsOwner() || ZNet.instance == null) return;
        // The read order mirrors Send.
        var world = p.ReadLong(); var character = p.ReadLong(); var sequence = p.ReadLong();
        var prefab = p.ReadString(); bool cheated = p.ReadBool(); float level = p.ReadSingle();
        if (world != ZNet.instance.GetWorldUID()) return;
        var zdo = view.GetZDO();
        var receipts = ZalraRia.Larder.Cooking.StationAddReceipts.Parse(zdo.GetString(ReceiptsKey, ""));
        var decision = receipts.Check(character, sequence);
        // Unknown gets no reply; the sender keeps its escrow and polls again.
        if (decision == ZalraRia.Larder.Cooking.StationAddDecision.Unknown) return;
        // A recorded answer is replayed, so re-sent requests never place a second unit.
        if (decision != default(ZalraRia.Larder.Cooking.StationAddDecision)) { Reply(view, sender, world, character, sequence, decision == ZalraRia.Larder.Cooking.StationAddDecision.Committed); return; }
        var activeAttempt = zdo.GetString(AttemptKey, "");
        if (!string.IsNullOrEmpty(activeAttempt)) {
            var active = Attempt.Load(activeAttempt);
            var activeDecision = receipts.Check(active.Character, active.Sequence);
            if (activeDecision != ZalraRia.Larder.Cooking.StationAddDecision.Committed && activeDecision != ZalraRia.Larder.Cooking.StationAddDecision.Rejected) {
                // An attempt still being applied blocks every new add; the sender hears nothing
                // and retries on its next poll.
                if (!active.Rejected) return;
                // A failed attempt becomes a rejection receipt before it is cleared, and the
                // receipts are read again so the sets built below include it.
                if (activeDecision == default(ZalraRia.Larder.Cooking.StationAddDecision)) { zdo.Set(ReceiptsKey, receipts.Record(active.Character, active.Sequence, false)); receipts = ZalraRia.Larder.Cooking.StationAddReceipts.Parse(zdo.GetString(ReceiptsKey, "")); }
                zdo.Set(AttemptKey, "");
                if (active.Character == character && active.Sequence == sequence) { Reply(view, sender, world, character, sequence, false); return; }
            }
        }
        // Both possible receipt sets are prepared before applying, so the callback only has to
        // write one of them.
        var acceptedReceipts = receipts.Record(character, sequence, true);
        var rejectedReceipts = ZalraRia.Larder.Cooking.StationAddReceipts.Parse(zdo.GetString(ReceiptsKey, "")).Record(character, sequence, false);
        // With native cooking inactive, the add is rejected at once, and the receipt is written
        // first.
        if (!NativeCooking.Active) { zdo.Set(ReceiptsKey, rejectedReceipts); Reply(view, sender, world, character, sequence, false); return; }
        var attempt = new Attempt { Character = character, Sequence = sequence };
        // The attempt is stored before the add, so a lost callback leaves the station blocking
        // this identity rather than forgetting it.
        zdo.Set(AttemptKey, attempt.Save());
        StationRpc.ApplyAdd(station, sender, prefab, cheated, level,
            (slot, placed) => {
                if (!view.IsValid() || !view.IsOwner()) return;
                var wanted = placed ? acceptedReceipts : rejectedReceipts;
                // If the receipt cannot be written and no matching value is already there, a unit
                // just placed is removed from its slot and the attempt is marked rejected, so the
                // next request turns it into a rejection receipt. If that slot now holds something
                // else, the error propagates with the attempt left pending.
                try { zdo.Set(ReceiptsKey, wanted); }
                catch { if (zdo.GetString(ReceiptsKey, "") == wanted) return; if (placed) { station.GetSlot(slot, out var current, out _, out _, out _); if (current != prefab) throw; station.SetSlot(slot, "", 0f, CookingStation.Status.NotDone, false, 0L); } attempt.Rejected = true; zdo.Set(AttemptKey, attempt.Save()); throw; }
                // The attempt is cleared and the sender answered only after the receipt is stored.
                zdo.Set(AttemptKey, ""); Reply(view, sender, world, character, sequence, placed);
            });
    }
    /// <summary>
    /// The reply goes only to the requesting peer.
    /// </summary>
    private static void Reply(ZNetView view, long sender, long world, long character, long sequence, bool accepted) {
        var p = new ZPackage(); p.Write(world); p.Write(character); p.Write(sequence); p.Write(accepted);
        view.InvokeRPC(sender, ResultRpc, p);
    }
    /// <summary>
    /// Accepted only from the station's current owner, and only when it names the exact active,
    /// unrejected escrow for this world, character and station; stale or foreign answers are
    /// ignored.
    /// </summary>
    private static void Result(CookingStation station, long sender, ZPackage p) {
        var player = Player.m_localPlayer;
        if (!Local(player) || sender != station.m_nview.GetZDO().GetOwner() || !TryLoadActive(player, out var escrow)) return;
        var world = p.ReadLong(); var character = p.ReadLong(); var sequence = p.ReadLong(); bool accepted = p.ReadBool();
        if (world != ZNet.instance.GetWorldUID() || escrow.World != world || escrow.Character != character ||
            player.GetPlayerID() != character || escrow.Sequence != sequence ||
            escrow.Station != station.m_nview.GetZDO().m_uid || escrow.Rejected) return;
        NoteSession(player);
        // A rejection returns the unit through FinishReject.
        if (!accepted) {
            escrow.Rejected = true;
            FinishReject(player, escrow);
            return;
        }
        // An acceptance keeps the escrow as a hold, unless this sequence was already proven
        // committed.
        if (proven.Contains(escrow.Sequence)) CommitProven(player, escrow);
        else RememberHold(player, escrow);
    }
}
}
