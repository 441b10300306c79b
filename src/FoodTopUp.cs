/*
 * Eats food from the player's Mantle Food slots after the local player spawns, after a verified
 * tombstone retrieval reported through a registered capability, or whenever the idle scan finds
 * slot food the game would let them eat. Requests are keyed to a session (player object, network
 * instance, Crucible generation, world UID, player ID), and any change in that identity clears the
 * pending request and the retrieval history. Tick must be called repeatedly: it runs the idle
 * scan, re-validates a pending request, waits for the player to be ready, then eats each eligible
 * slot item through the game's own UseItem path.
 */
using BepInEx.Configuration;
using ZalraRia.Larder.Eating;
using ZalraRia.Cyribex.Crucible;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ZalraRia.Larder.Runtime {
    internal static class FoodTopUp {
        internal const string RetrievalCapability = "cyribex.larder.food.retrieved";
        /// <summary>
        /// Times come from Time.realtimeSinceStartup, so a request queued at 50s is abandoned at
        /// 230s, the idle scan runs at most every 2s, and readiness is polled every 0.1s.
        /// </summary>
        private const float MaxReadyWaitSeconds = 180f, AutoCadenceSeconds = 2f, ReadyPollSeconds = 0.1f;
        private static ConfigEntry<bool> enabled;
        internal static ConfigEntry<bool> AutoFromSlots;
        /// <summary>
        /// -1 means no session is bound; Scope treats any other generation as a session change.
        /// </summary>
        private static long sessionGeneration = -1;
        private static float nextAuto;
        /// <summary>
        /// Tomb IDs already acted on in the current session, compared ordinally so each tomb
        /// triggers eating at most once; cleared with the session.
        /// </summary>
        private static readonly HashSet<string> graves = new HashSet<string>(StringComparer.Ordinal);
        private static Harmony patches;
        /// <summary>
        /// actor is the player a pending request targets, lastSpawn keeps a single player object
        /// from queuing twice on spawn, and sessionPlayer is the identity Scope binds to.
        /// </summary>
        private static Player actor, lastSpawn, sessionPlayer;
        private static ZNet sessionNet;
        private static long world, playerId; private static float deadline, nextCheck;
        /// <summary>
        /// eating is set only while Tick runs the eating loop, so Queue and AutoCheck ignore
        /// requests raised by the eating itself.
        /// </summary>
        private static bool pending, eating;
        private static FoodTopUpReason requestReason;
        private static int attempts, consumed;
        private static string lastResult = "idle";
        /// <summary>
        /// Shutdown runs first so a repeated call removes earlier patches and state before binding
        /// the settings and patching again.
        /// </summary>
        internal static void Initialize(ConfigFile config, ProductRegistration source) {
            Shutdown();
            AutoFromSlots = CyribexConfig.Bind(config, "3 - Eating", "Eat From Food Slots Automatically", true, "Whenever food in your configured Mantle Food slots can be eaten (a free food slot, or a food low enough that the game lets you eat it again), eat it using the game's normal eating rules. Consumes actual items; does nothing without Mantle Food slots.");
            enabled = CyribexConfig.Bind(config, "3 - Eating", "Food Slots On Spawn And Retrieval", true, "After joining a world, respawning or fully retrieving your own tombstone, eat available food from your configured Mantle Food slots using the game's normal eating rules. Consumes actual items; does nothing without Mantle Food slots.");
            // Other products invoke Retrieved through this capability with (world UID, player ID,
            // tomb ID).
            source.AddCapability(RetrievalCapability, new Version(1, 0), (Action<long, long, string>)Retrieved);
            patches = new Harmony("com.cyribex.larder.foodtopup");
            new PatchClassProcessor(patches, typeof(SpawnPatch)).Patch();
            new PatchClassProcessor(patches, typeof(DestroyPatch)).Patch();
            new PatchClassProcessor(patches, typeof(FoodRetrieval.TakeAllPatch)).Patch();
            new PatchClassProcessor(patches, typeof(FoodRetrieval.TransferPatch)).Patch();
        }
        [HarmonyPatch(typeof(Player), "OnDestroy")]
        private static class DestroyPatch {
            /// <summary>
            /// Runs before the bound player is destroyed so no request or history outlives that
            /// player object.
            /// </summary>
            [HarmonyPrefix] static void Before(Player __instance) { if (__instance == sessionPlayer) ClearSession(); }
        }
        [HarmonyPatch(typeof(Player), "OnSpawned")]
        private static class SpawnPatch {
            /// <summary>
            /// Skips the spawn hook when another prefix stopped the original OnSpawned from
            /// running.
            /// </summary>
            [HarmonyPostfix] static void After(Player __instance, bool __runOriginal) { if (__runOriginal && Plugin.AllowsUi) Spawned(__instance); }
        }
        /// <summary>
        /// Returns true only for a live local player in a loaded world with nonzero world and
        /// player IDs; a remote player just returns false, while a missing player or world clears
        /// the session.
        /// </summary>
        private static bool Scope(Player player) {
            if (player && player != Player.m_localPlayer) return false;
            if (!player || !ZNet.instance || ZNet.instance.GetWorld() == null) { ClearSession(); return false; }
            long w = ZNet.instance.GetWorldUID(), pid = player.GetPlayerID(); if (w == 0 || pid == 0) { ClearSession(); return false; }
            long g = ZalraRia.Cyribex.Crucible.Plugin.Session.Generation;
            // Any difference in player object, network instance, generation, world or player ID
            // starts a fresh session, dropping pending work and tomb history before rebinding.
            if (sessionPlayer != player || sessionNet != ZNet.instance || sessionGeneration != g || world != w || playerId != pid) {
                ClearSession(); sessionPlayer = player; sessionNet = ZNet.instance; sessionGeneration = g; world = w; playerId = pid;
            }
            return true;
        }
        /// <summary>
        /// Queues only the first spawn seen for a given player object in a session.
        /// </summary>
        internal static void Spawned(Player player) { if (enabled?.Value == true && Scope(player) && lastSpawn != player) { lastSpawn = player; Queue(player, FoodTopUpReason.Spawned); } }
        /// <summary>Accepts an end-to-end verified Tomb action from the same proven generation/world/player as a ready own player.</summary>
        internal static void Retrieved(long sourceWorld, long sourcePlayer, string tombId) {
            Player player = Player.m_localPlayer;
            if (enabled?.Value != true || !Scope(player) || sourceWorld != world || sourcePlayer != playerId || string.IsNullOrEmpty(tombId) || tombId.Length > 128 || player.IsDead()) return;
            if (graves.Contains(tombId)) return;
            // At 256 remembered tombs further retrievals are refused rather than evicting old
            // entries, until the session clears.
            if (graves.Count >= 256) { lastResult = "retrieval-history-full"; return; }
            graves.Add(tombId); Queue(player, FoodTopUpReason.Retrieved);
        }
        /// <summary>
        /// A new request replaces any pending one, restarts the 180s deadline and clears nextCheck
        /// so the next Tick checks readiness at once.
        /// </summary>
        private static void Queue(Player player, FoodTopUpReason reason) { if (eating) return; actor = player; requestReason = reason; pending = true; deadline = Time.realtimeSinceStartup + MaxReadyWaitSeconds; nextCheck = 0; lastResult = "waiting-" + reason; }
        // Idle scan: no pending queue, polled at the cadence. Only initiates when something eats.
        private static void AutoCheck() {
            Player player = Player.m_localPlayer;
            if (AutoFromSlots?.Value != true || eating || !Plugin.Ready || !Plugin.AllowsUi || !player || player.IsDead()) return;
            // The cadence is advanced before the scope check, so a failing check still waits the
            // full 2s before the next scan.
            float now = Time.realtimeSinceStartup; if (now < nextAuto) return; nextAuto = now + AutoCadenceSeconds;
            if (!Scope(player)) return;
            Inventory inventory = player.GetInventory();
            if (!MantleFoodIntegration.TryFoodCells(inventory, out IReadOnlyList<Tuple<int, int>> cells)) return;
            foreach (Tuple<int, int> cell in cells) {
                ItemDrop.ItemData item = inventory.GetItemAt(cell.Item1, cell.Item2);
                if (item?.m_shared == null || item.m_stack <= 0 || item.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Consumable) continue;
                if (!(item.m_shared.m_food > 0 || item.m_shared.m_foodStamina > 0 || item.m_shared.m_foodEitr > 0)) continue;
                // Finding one eatable slot is enough to queue an Auto request; Tick then walks
                // every slot itself.
                if (player.CanEat(item, false)) { Queue(player, FoodTopUpReason.Auto); return; }
            }
        }
        internal static void Tick() {
            if (eating || !Scope(Player.m_localPlayer)) return;
            // Two paths share this gate ladder: the enqueued retrieval/spawn request and the
            // idle auto scan.
            if (!pending) AutoCheck();
            // The setting matching the request's reason must still be on (decided by
            // FoodTopUpRules.Allowed); otherwise the request is dropped, not retried.
            if (!pending) return;
            // Re-check the exact configured setting, world, local player and liveness. A disable or expired
            // deadline cannot survive until the gameplay-ready gate.
            if (!FoodTopUpRules.Allowed(requestReason, enabled?.Value == true, AutoFromSlots?.Value == true) || !Plugin.Ready || !Plugin.AllowsUi || !actor || actor != Player.m_localPlayer || !ZNet.instance || ZNet.instance.GetWorld() == null ||
                    ZNet.instance.GetWorldUID() != world || actor.GetPlayerID() != playerId || actor.IsDead()) { pending = false; lastResult = "cancelled"; return; }
            float now = Time.realtimeSinceStartup; if (now >= deadline) { pending = false; lastResult = "readiness-timeout"; return; }
            if (now < nextCheck) return; nextCheck = now + ReadyPollSeconds;
            ZNetView view = actor.GetComponent<ZNetView>(); Game game = Game.instance; PlayerProfile profile = game ? game.GetPlayerProfile() : null;
            // Each failing readiness condition (network ownership, matching profile, Crucible
            // authority for this world, cutscene, teleport, attack, dodge or any wakeup flag)
            // leaves the request pending for the next poll until the deadline.
            if (!view || !view.IsValid() || !view.IsOwner() || profile == null || profile.GetPlayerID() != playerId || !ZalraRia.Cyribex.Crucible.Plugin.Session.AuthorityReady || ZalraRia.Cyribex.Crucible.Plugin.Session.WorldId != world || actor.InCutscene() || actor.IsTeleporting() || actor.InAttack() || actor.InDodge() || actor.m_wakeupTimer >= 0 || !actor.m_animator || actor.m_animator.GetBool("wakeup") || view.GetZDO() == null || view.GetZDO().GetBool(ZDOVars.s_wakeup, true)) return;
            Inventory inventory = actor.GetInventory();
            // Missing slot cells also leave the request pending, so it retries until the deadline.
            if (!MantleFoodIntegration.TryFoodCells(inventory, out IReadOnlyList<Tuple<int, int>> cells)) return;
            // pending is cleared before eating, so a failure inside the loop ends this request
            // rather than repeating it.
            pending = false; eating = true;
            try {
                foreach (Tuple<int, int> cell in cells) {
                    if (!actor || actor != Player.m_localPlayer || actor.IsDead()) { break; }
                    // Stops if the player's inventory object was swapped mid-loop, since the cell
                    // positions belong to the old one.
                    if (inventory != actor.GetInventory()) { break; }
                    ItemDrop.ItemData item = inventory.GetItemAt(cell.Item1, cell.Item2);
                    if (item?.m_shared == null || item.m_stack <= 0 || item.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Consumable) { continue; }
                    if (!(item.m_shared.m_food > 0 || item.m_shared.m_foodStamina > 0 || item.m_shared.m_foodEitr > 0)) { continue; }
                    // Use the game's food rule only here. No healing item, bandage, pickle, Beltstrap exception or equipping.
                    if (!actor.CanEat(item, false)) { continue; }
                    // UseItem may remove the item when its stack runs out, so a stack of 3 that
                    // leaves 2 adds 1 to consumed, and one that is removed counts as 0 left and
                    // adds 3.
                    int stack = item.m_stack; attempts++;
                    actor.UseItem(inventory, item, true);
                    int after = inventory.ContainsItem(item) ? item.m_stack : 0;
                    if (after < stack) { consumed += stack - after; }
                }
                // Set even when the loop stopped early or ate nothing.
                lastResult = "completed";
            } finally { eating = false; }
        }
        /// <summary>
        /// Leaves attempts, consumed and lastResult alone so Status keeps the running totals across
        /// sessions.
        /// </summary>
        private static void ClearSession() { pending = false; sessionPlayer = null; lastSpawn = null; actor = null; sessionNet = null; sessionGeneration = -1; world = playerId = 0; graves.Clear(); nextAuto = nextCheck = deadline = 0; }
        /// <summary>
        /// Returns an anonymous snapshot for diagnostics; the fields are read through reflection or
        /// dynamic, not a named type.
        /// </summary>
        internal static object Status() { return new { Enabled = enabled?.Value == true, Auto = AutoFromSlots?.Value == true, Pending = pending, World = world, Player = playerId, Result = lastResult, Attempts = attempts, Consumed = consumed, Graves = graves.Count }; }
        internal static void Shutdown() {
            // Also zeroes the counters and result that ClearSession keeps.
            patches?.UnpatchSelf(); patches = null; enabled = null; AutoFromSlots = null; nextAuto = 0; pending = eating = false; lastSpawn = null; actor = null; ClearSession(); attempts = consumed = 0; lastResult = "idle";
        }
    }
}
