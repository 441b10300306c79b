/*
 * Hosts the plugin entry point and a safe-area stamina rule. Plugin.Awake registers the product
 * with Crucible, declares step-aside sources and capabilities, and initializes the config-backed
 * modules. Start reads the step-aside decisions and starts Cooking and the reference import,
 * Update ticks the modules each frame, and Shutdown tears everything down after a failure or on
 * destroy. SafeStamina zeroes chosen stamina costs while no enemy is near the local player. It
 * caches each scan briefly and drops that cache when settings change, config reloads, its enabled
 * state flips or the session generation moves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Utils;
using UnityEngine;
using ZalraRia.Cyribex.Crucible;
using ZalraRia.Larder.Exertion;
using ZalraRia.Larder.Runtime.Adopted.FeastMaster;
using ZalraRia.Larder.Runtime.Adopted.FoodHud;
using ZalraRia.Larder.Runtime.Adopted.GrindstoneCooking;

namespace ZalraRia.Larder.Runtime {
/// <summary>
/// Optional creature-aware relief for stamina deliberately spent by the
/// player. The nearby scan throttles the hot Humanoid.UseStamina path to at
/// most four checks per second.
/// </summary>
public static class SafeStamina {
    private const string Section = "5 - Exertion";
    /// <summary>
    /// Used twice: as the cache lifetime in seconds and, in Safe, as the squared-distance limit, so
    /// moving more than 0.5 m also forces a rescan.
    /// </summary>
    private const float ScanInterval = .25f;
    private static readonly List<ConfigEntryBase> entries = new();
    /// <summary>
    /// One switch per SafeStaminaAction value; Initialize fills it and Shutdown clears it, so a
    /// repeated Initialize does not hit a duplicate key.
    /// </summary>
    private static readonly Dictionary<SafeStaminaAction, ConfigEntry<bool>> actions = new();
    private static ConfigFile? config;
    private static CyribexLog? log;
    private static ConfigEntry<bool>? enabled;
    private static ConfigEntry<float>? radius;
    private static ConfigEntry<string>? ignoredCreatures;
    private static IgnoredCreatures ignoredNames = new("");
    /// <summary>
    /// The spec string ignoredNames was last built from, so the parser reruns only when the setting
    /// text changes.
    /// </summary>
    private static string? ignoredSpecification;
    /// <summary>
    /// Weak so the cache never keeps a destroyed Player alive; a collected or different player
    /// misses the cache.
    /// </summary>
    private static WeakReference<Player>? scannedPlayer;
    private static Vector3 scannedPosition;
    private static float scanExpires;
    // Start false so a supported scan failure cannot become enemy-free relief.
    private static bool scannedSafe;
    /// <summary>
    /// scanWarning limits the scan-failure warning to one per Initialize/Shutdown cycle.
    /// </summary>
    private static bool wasEnabled, scanWarning;
    /// <summary>
    /// Last seen session generation; Tick invalidates the cache when it changes.
    /// </summary>
    private static long generation;
    /// <summary>
    /// All three must hold: a bound entry, an active Exertion module, and an effective value of
    /// true, with false as the fallback.
    /// </summary>
    public static bool Enabled => enabled != null &&
        NativeFeastMaster.Active("Exertion") &&
        CyribexConfig.Effective(enabled, Plugin.Guid, ConfigScope.Individual, false, true); // default off
    public static void Initialize(ConfigFile file, CyribexLog? logger) {
        // Resets earlier bindings, handlers and cache before binding again.
        Shutdown();
        // Checked before any Bind call, since Bind dereferences config.
        config = file ?? throw new ArgumentNullException(nameof(file));
        log = logger;
        enabled = Bind("Safe Area Stamina", false,
            "Actions switched on below cost no stamina while no hostile creature is within Safe Area Radius. Off keeps the ordinary Exertion rules.");
        radius = Bind("Safe Area Radius", 25f, "Radius in meters checked for hostile creatures. 0 counts only creatures touching you. Only creatures in loaded areas are checked.", new AcceptableValueRange<float>(0f, float.MaxValue));
        ignoredCreatures = Bind("Safe Area Ignored Creatures", "",
            "Comma-separated creature prefab or displayed names that do not count as nearby enemies. Empty ignores nothing. Matching is case-insensitive.");
        foreach (SafeStaminaAction action in Enum.GetValues(typeof(SafeStaminaAction))) {
            // Each action defaults to on, except Encumbered, which defaults to off.
            actions.Add(action, Bind("Safe Area " + action, action != SafeStaminaAction.Encumbered, action switch {
                SafeStaminaAction.Encumbered => "While safe, encumbered walking costs no stamina and blocked stamina regeneration is allowed. Off keeps the ordinary encumbrance penalty. Other safe-action switches still apply.",
                SafeStaminaAction.Swim => "Free safe swimming; this also prevents stamina-driven drowning while safe.",
                SafeStaminaAction.Sneak => "Sneaking costs no stamina while safe.",
                SafeStaminaAction.Build => "Placing with the hammer, hoe and cultivator costs no stamina while safe.",
                SafeStaminaAction.Jump => "Jumping costs no stamina while safe.",
                SafeStaminaAction.Sprint => "Sprinting costs no stamina while safe.",
                _ => "Weapon and tool swings cost no stamina while safe. Holding a drawn bow still costs stamina."
            }));
        }
        // Any setting change or reload drops the scan cache and marks patches dirty.
        config.SettingChanged += Changed; config.ConfigReloaded += Reloaded;
        PatchSwitch.MarkDirty();
    }
    private static ConfigEntry<T> Bind<T>(string key,T value,string description,
        AcceptableValueBase? range = null) {
        var e = CyribexConfig.Bind(config!, Section, key, value, description, ConfigScope.Individual, range);
        CyribexBlockedOptions.Track(Plugin.Guid, e, ConfigScope.Individual, true);
        entries.Add(e); return e;
    }
    private static bool ActionEnabled(SafeStaminaAction action) =>
        actions.TryGetValue(action, out var entry) && CyribexConfig.Effective(entry, Plugin.Guid, ConfigScope.Individual, true, true);
    /// <summary>True while the local cheat gate and action switch apply.</summary>
    public static bool Applies(SafeStaminaAction action) => Enabled && ActionEnabled(action);
    /// <summary>Polls the applied multiplayer gate without a per-call config read.</summary>
    public static void Tick() {
        if (config == null) return;
        // Read once per frame here; a change in Enabled or in the session generation invalidates
        // the cache.
        var active = Enabled;
        // Uses generation 0 while Crucible is not ready.
        var current = Cyribex.Crucible.Plugin.IsReady ? Cyribex.Crucible.Plugin.Session.Generation : 0;
        if (active != wasEnabled || current != generation) {
            wasEnabled = active; generation = current; Invalidate();
        }
    }
    private static void Changed(object sender, SettingChangedEventArgs args) => Invalidate();
    private static void Reloaded(object sender, EventArgs args) => Invalidate();
    private static void Invalidate() {
        // Clearing the player and expiry makes the next Safe call rescan.
        scannedPlayer = null; scanExpires = 0;
        PatchSwitch.MarkDirty();
    }
    /// <summary>
    /// Only the local, living player that owns its network view and is not in the intro or
    /// teleporting is eligible. This also requires Enabled.
    /// </summary>
    private static bool LocalReady(Player? player) =>
        Enabled && player != null && ReferenceEquals(player, Player.m_localPlayer) &&
        !player.IsDead() && !player.InIntro() && !player.IsTeleporting() &&
        player.m_nview != null && player.m_nview.IsValid() && player.m_nview.IsOwner();
    private static bool Safe(Player? player) {
        if (!LocalReady(player)) return false;
        var here = player!.transform.position; var now = Time.time;
        // Cache hit only for the same Player object, within 0.25 s of the last scan, and less than
        // 0.5 m from where it was taken.
        if (scannedPlayer != null && scannedPlayer.TryGetTarget(out var prior) &&
            ReferenceEquals(prior, player) && now < scanExpires && (here - scannedPosition).sqrMagnitude < ScanInterval) return scannedSafe;
        bool result = false;
        try {
            float distance = CyribexConfig.Effective(radius, Plugin.Guid, ConfigScope.Individual, 25f, true);
            // An unusable radius returns false directly. This path skips the cache write, so the
            // next call checks again.
            if (float.IsNaN(distance) || float.IsInfinity(distance) || distance < 0) return false;
            string specification = CyribexConfig.Effective(ignoredCreatures, Plugin.Guid, ConfigScope.Individual, "", true);
            if (!string.Equals(specification, ignoredSpecification, StringComparison.Ordinal)) {
                // Rebuilt only when the spec text differs by ordinal comparison, not on every
                // scan.
                ignoredNames = new IgnoredCreatures(specification);
                ignoredSpecification = specification;
            }
            // Starts safe and turns unsafe on the first enemy found.
            result = true;
            foreach (var other in Character.GetAllCharacters()) {
                if (other == null || ReferenceEquals(other, player) || other.IsDead()) continue;
                // A character breaks safety only if it is alive, within the radius, hostile to the
                // player and not matched by prefab or hover name in the ignore list.
                if (Vector3.Distance(here, other.transform.position) <= distance &&
                    BaseAI.IsEnemy(player, other) &&
                    !ignoredNames.Contains(Utils.GetPrefabName(other.gameObject), other.GetHoverName())) { result = false; break; }
            }
        } catch (Exception exception) {
            // Fail closed: transient component/config/object errors must never
            // remove a player's ordinary stamina costs.
            result = false;
            if (!scanWarning) { scanWarning = true; log?.Warning("Safe-area scan unavailable; ordinary stamina costs retained: " + exception.GetType().Name); }
        }
        // Stores position and time with the result; the cache ends on expiry, movement or
        // invalidation.
        scannedPlayer = new WeakReference<Player>(player); scannedPosition = here; scannedSafe = result; scanExpires = now + ScanInterval;
        return result;
    }
    public static float Multiplier(Player player, SafeStaminaAction action, float value) =>
        value > 0 && Applies(action) && Safe(player) ? 0 : value;
    public static float Cost(Player? player, SafeStaminaAction action, float value) =>
        value > 0 && Applies(action) && Safe(player) ? 0 : value;
    public static bool ProtectsFromDrowning(Player? player) =>
        Applies(SafeStaminaAction.Swim) && Safe(player);
    public static bool AllowsBlockedRegeneration(Player player) {
        if (!LocalReady(player)) return false;
        // Collects every condition currently blocking regeneration, so the rules can weigh them
        // against the Swim, Attacks and Encumbered switches.
        StaminaBlock blocks = 0;
        if (player.IsEncumbered()) blocks |= StaminaBlock.Encumbered;
        // Counts as swimming only while off the ground.
        if (player.IsSwimming() && !player.IsOnGround()) blocks |= StaminaBlock.Swimming;
        if (player.InAttack()) blocks |= StaminaBlock.Attack;
        if (player.InDodge()) blocks |= StaminaBlock.Dodge;
        if (player.m_wallRunning) blocks |= StaminaBlock.WallRun;
        return SafeStaminaRules.AllowsBlockedRegeneration(blocks,
            ActionEnabled(SafeStaminaAction.Swim), ActionEnabled(SafeStaminaAction.Attacks),
            ActionEnabled(SafeStaminaAction.Encumbered)) && Safe(player);
    }
    public static void Shutdown() {
        if (config != null) {
            // Unsubscribes before config is nulled, while the file reference is still available.
            config.SettingChanged -= Changed;
            config.ConfigReloaded -= Reloaded;
        }
        foreach (var entry in entries) CyribexBlockedOptions.Untrack(entry);
        // Safe to call repeatedly: the lists are emptied and every field returns to its
        // pre-Initialize state.
        entries.Clear(); actions.Clear(); enabled = null; radius = null; config = null; log = null; ignoredCreatures = null;
        ignoredSpecification = null; ignoredNames = new IgnoredCreatures("");
        scannedPlayer = null; scanExpires = 0; wasEnabled = scanWarning = false; generation = 0;
        PatchSwitch.MarkDirty();
    }
}
[BepInPlugin(Guid, Name, Version),
 BepInDependency("com.cyribex.crucible", "0.3.32"),
 BepInDependency("com.cyribex.crucible.ui", "0.3.21"),
 BepInDependency("com.jotunn.jotunn", "2.30.2"),
 NetworkCompatibility(Jotunn.Utils.CompatibilityLevel.EveryoneMustHaveMod, Jotunn.Utils.VersionStrictness.Minor)]
public sealed class Plugin : BaseUnityPlugin {
    /// <summary>
    /// Guid is also the owner prefix that Describe uses to find this plugin's Harmony patches.
    /// </summary>
    public const string Guid = "com.cyribex.larder", Name = "Larder", Version = "0.2.18", Family = "Hearth";
    private const string FoodSourceId = "com.cyribex.larder.food";
    private const string CookingSourceId = "com.cyribex.larder.cooking";
    private const string RestDelaySourceId = "com.cyribex.larder.rest_delay";
    private ProductRegistration? registration;
    private LarderReferenceImport? referenceImport;
    private CyribexLog? log;
    private bool started;
    // Cached at Start.
    private static bool foodsAside, cookingAside, restDelayAside;
    public static bool Ready { get; private set; }
    public static bool AllowsUi { get; private set; }
    public static bool SteppedAside => foodsAside || cookingAside;
    public static bool RestDelaySteppedAside => restDelayAside;
    /// <summary>
    /// False until Awake finishes and while Crucible authority reports the product inactive.
    /// </summary>
    public static bool GameplayAvailable =>
        Ready && CyribexAuthority.ProductActive(Guid, out _);
    public static bool ModuleActive(string module) {
        if (!GameplayAvailable) return false;
        // Maps module names to the step-aside flag that governs them. Cheats needs both food and
        // Cooking active, and an unknown name is false.
        return module switch {
            "Foods" or "Eating" or "Recovery" or "Exertion" or "Kitchen" => !foodsAside,
            "Cooking" => !cookingAside,
            "Cheats" => !foodsAside && !cookingAside,
            _ => false
        };
    }
    /// <summary>
    /// Diagnostic lines for the capability registered in Awake. The last line lists methods patched
    /// by any Harmony owner starting with Guid plus a dot, sorted ordinally.
    /// </summary>
    private static IReadOnlyList<string> Describe() => new[] {
        "food/eating/recovery/exertion/kitchen: " +
            (foodsAside ? "steps aside for FeastMaster" : ModuleActive("Foods") ? "active" : "session inactive"),
        "Cooking: " +
            (cookingAside ? "steps aside for GrindstoneSkills" :
             ModuleActive("Cooking") ? "active" : "session inactive"),
        "Rested delay: " + (restDelayAside ? "steps aside for OpenKeep" :
            RestDelayPatch.Prepare() ? "custom delay" : "native delay"),
        "cheat gate: " + CyribexAuthority.Decide(Guid, ConfigScope.Cheats, true).Reason,
        "native patch groups: " + string.Join(", ", Harmony.GetAllPatchedMethods()
            .Where(method => Harmony.GetPatchInfo(method)?.Owners.Any(owner =>
                owner.StartsWith(Guid + ".", StringComparison.Ordinal)) == true)
            .Select(method => method.DeclaringType?.Name + "." + method.Name)
            .OrderBy(name => name, StringComparer.Ordinal))
    };

    private void Awake() {
        log = CyribexLog.For(Logger, Name);
        try {
            // Throwing here sends control to the catch, which tears down anything already set up.
            if (!Cyribex.Crucible.Plugin.IsReady)
                throw new InvalidOperationException("Required Crucible is not ready");
            registration = Cyribex.Crucible.Plugin.Services.Register(new ProductMetadata(
                Guid, Name, new Version(Version), new Version(0, 1), new Version(0, 1),
                MultiplayerPolicy.AdminOnly, Family));
            // Headless/dedicated servers run world rules without HUD objects.
            AllowsUi = CyribexHeadless.AllowsUi;
            LarderText.Initialize(Info.Metadata, Logger);
            // Identify the shared food surface before any adopted hook is prepared.
            if (Cyribex.Crucible.Plugin.Services.StepAside.Declared(FoodSourceId).Count == 0)
                CyribexStepAside.Declare(FoodSourceId, "Larder food and kitchen rules",
                    new[] { new SourceMod("com.FeastMaster", "FeastMaster") });
            if (Cyribex.Crucible.Plugin.Services.StepAside.Declared(CookingSourceId).Count == 0)
                CyribexStepAside.Declare(CookingSourceId, "Larder Cooking rules",
                    new[] { new SourceMod("com.GrindstoneSkills", "GrindstoneSkills") });
            if (Cyribex.Crucible.Plugin.Services.StepAside.Declared(RestDelaySourceId).Count == 0)
                CyribexStepAside.Declare(RestDelaySourceId, "Larder Rested delay",
                    new[] { new SourceMod("milkyteam.openkeep", "OpenKeep") });
            if (AllowsUi) NativeFoodHud.Register();
            NativeFeastMaster.Initialize(Config, log, ModuleActive);
            SafeStamina.Initialize(Config, log);
            FoodTopUp.Initialize(Config, registration);
            // Reports (0, false) while Cooking is inactive; otherwise it returns the best dish
            // value and whether the prefab is an ingredient.
            registration.AddCapability("cyribex.larder.kitchen_uses", new Version(1, 0),
                new Func<string, Tuple<float, bool>>(prefab => ModuleActive("Cooking")
                    ? Tuple.Create(KitchenUses.BestDish(prefab), KitchenUses.IsIngredient(prefab))
                    : Tuple.Create(0f, false)));
            registration.AddCapability("cyribex.larder.hud.foodslots", new Version(1, 0),
                new Func<Tuple<int, float>>(() => AllowsUi && (ModuleActive("Eating") || FoodSlotsHud.CurrentHudExtended)
                    ? NativeFoodHud.CapabilityGeometry()
                    : Tuple.Create(0, 0f)));
            registration.AddCapability("cyribex.larder.foodslots.count",
                new Version(1, 0), new Func<int>(() => ModuleActive("Eating")
                    ? NativeFeastMaster.Value(Adopted.FeastMaster.Settings.FoodSlots) : -1));
            registration.AddCapability("cyribex.diagnostics." + Guid, new Version(1, 0),
                new Func<IReadOnlyList<string>>(Describe));
            // Set last, so Start and Update do nothing unless every step above succeeded.
            Ready = true;
            log.Info(AllowsUi ? "Larder registered; native food and Cooking modules start after discovery."
                : "Larder registered headless; native world rules are available without HUD objects.");
        } catch (Exception exception) {
            Shutdown();
            log?.Error("Larder initialization rejected: " + exception);
        }
    }
    private void Start() {
        if (!Ready || log == null) return;
        try {
            // Yield decisions are read in Start, after Awake, and cached in the static flags that
            // ModuleActive consults.
            foodsAside = CyribexStepAside.ShouldYield(FoodSourceId);
            cookingAside = CyribexStepAside.ShouldYield(CookingSourceId);
            restDelayAside = CyribexStepAside.ShouldYield(RestDelaySourceId);
            PatchSwitch.MarkDirty();
            // Cooking activity is passed as a callback, so it follows ModuleActive on each check.
            NativeCooking.Initialize(Config, log, () => ModuleActive("Cooking"));
            AnyQuality.Install(log);
            referenceImport = new LarderReferenceImport(Config, log);
            // Set only after all modules start; Update ticks them only once this is true.
            started = true;
        } catch (Exception exception) {
            log?.Error("Larder modules rejected: " + exception);
            Shutdown();
        }
    }
    private void Update() {
        if (!Ready) return;
        // Text ticks as soon as registration is Ready, even before the modules start.
        LarderText.Tick();
        if (!started) return;
        SafeStamina.Tick();
        NativeFeastMaster.Tick();
        FoodTopUp.Tick();
        NativeCooking.Tick();
        referenceImport?.Tick();
    }
    private void OnDestroy() => Shutdown();
    private void Shutdown() {
        // Tear down every section even if one fails: the remaining registered
        // Harmony owners and GameObject hooks must not outlive a rejected run.
        Ready = false;
        started = false;
        referenceImport?.Dispose();
        referenceImport = null;
        // Each step runs in its own try, so one failing teardown still lets the rest run and is
        // only logged.
        foreach (Action step in new Action[] {
            AnyQuality.Shutdown, FoodTopUp.Shutdown, NativeCooking.Shutdown,
            SafeStamina.Shutdown, NativeFeastMaster.Shutdown, LarderText.Shutdown }) {
            try { step(); } catch (Exception exception) { log?.Warning("Larder teardown " + step.Method.DeclaringType?.FullName + "." + step.Method.Name + ": " + exception); }
        }
        // The registration, and with it the capabilities added in Awake, is disposed after the
        // modules.
        registration?.Dispose(); registration = null;
        foodsAside = false; cookingAside = false; restDelayAside = false;
        AllowsUi = false;
    }
}
}
