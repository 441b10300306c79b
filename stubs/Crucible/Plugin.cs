// Working replacement of the companion framework ZalraRia.Cyribex.Crucible (written from Larder's callers): loader plug-ins, services and session.
using System.Collections.Generic;
using BepInEx;
using HarmonyLib;

namespace ZalraRia.Cyribex.Crucible;

public enum SessionRole { SinglePlayer, Host, DedicatedServer, Client }

[BepInPlugin("com.cyribex.crucible", "Crucible", "0.3.32")]
public sealed class Plugin : BaseUnityPlugin
{
    internal const string SkillsHarmonyId = "com.cyribex.crucible.skills";
    private Harmony harmony;

    public static bool IsReady { get; private set; }
    public static CrucibleServices Services { get; } = new CrucibleServices();
    public static CrucibleSession Session { get; } = new CrucibleSession();

    private void Awake()
    {
        harmony = new Harmony(SkillsHarmonyId);
        harmony.Patch(AccessTools.Method(typeof(Player), nameof(Player.RaiseSkill), new[] { typeof(Skills.SkillType), typeof(float) }),
            prefix: new HarmonyMethod(typeof(CyribexSkills), nameof(CyribexSkills.RaiseSkillPrefix)));
        Session.Refresh();
        IsReady = true;
    }

    private void Update() => Session.Refresh();

    private void OnDestroy()
    {
        IsReady = false;
        harmony?.UnpatchAll(SkillsHarmonyId);
        harmony = null;
    }
}

/// <summary>The UI side of the framework; Larder only depends on its presence.</summary>
[BepInPlugin("com.cyribex.crucible.ui", "Crucible UI", "0.3.21")]
[BepInDependency("com.cyribex.crucible")]
public sealed class UiPlugin : BaseUnityPlugin
{
}

public sealed class CrucibleServices
{
    private readonly Dictionary<string, ProductRegistration> products = new();

    public StepAsideService StepAside { get; } = new StepAsideService();
    public CapabilityService Capabilities { get; } = new CapabilityService();

    public ProductRegistration Register(ProductMetadata metadata)
    {
        if (products.ContainsKey(metadata.Guid))
            throw new System.InvalidOperationException("Product already registered: " + metadata.Guid);
        var registration = new ProductRegistration(metadata, this);
        products.Add(metadata.Guid, registration);
        return registration;
    }

    internal bool IsRegistered(string guid) => guid != null && products.ContainsKey(guid);

    internal void Remove(ProductRegistration registration)
    {
        if (products.TryGetValue(registration.Metadata.Guid, out var current) && current == registration)
            products.Remove(registration.Metadata.Guid);
    }
}

/// <summary>Follows the game's network object: a new object or world UID starts a new generation.</summary>
public sealed class CrucibleSession
{
    private ZNet net;
    private long world;
    private long generation = 1;
    private SessionRole role;
    private bool authority;

    public long Generation { get { Refresh(); return generation; } }
    public long WorldId { get { Refresh(); return world; } }
    public SessionRole Role { get { Refresh(); return role; } }
    public bool AuthorityReady { get { Refresh(); return authority; } }

    internal void Refresh()
    {
        ZNet current = ZNet.instance;
        if (current == null) current = null;
        long uid = current != null ? current.GetWorldUID() : 0;
        if (!ReferenceEquals(current, net) || uid != world)
        {
            net = current;
            world = uid;
            generation++;
        }
        role = current == null ? SessionRole.SinglePlayer
            : !current.IsServer() ? SessionRole.Client
            : current.IsDedicated() ? SessionRole.DedicatedServer
            : SessionRole.Host;
        authority = current != null && (uid != 0 || current.GetWorld() != null);
    }
}
