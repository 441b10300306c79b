// Plays the mod loader and the game around Larder over the stand-ins of stubs/: a small world, the
// framework's plug-in and Larder's Plugin on GameObjects, Awake, Start, Update frames, OnDestroy.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using ZalraRia.Cyribex.Crucible;
using Crucible = ZalraRia.Cyribex.Crucible;
using LarderPlugin = ZalraRia.Larder.Runtime.Plugin;

/// <summary>
/// Builds one world, the three plug-ins and a player from tracked GameObjects. It also sets
/// process-wide state (config path, clocks, plug-in list, log handler), so only one instance should
/// be live at a time.
/// </summary>
public sealed class Sandbox : IDisposable
{
    public readonly List<string> Log = new();
    public GameObject Loader, World;
    public ObjectDB Items;
    public Player Player;
    public CookingStation Station;
    public Fermenter Fermenter;
    public LarderPlugin Larder;
    /// <summary>
    /// Every object made through Make, in creation order: Frames sends Update in this order, and
    /// Dispose destroys them in reverse.
    /// </summary>
    readonly List<GameObject> objects = new();
    /// <summary>
    /// Null until MantleFoodSlots runs; replaced on each call and released by Dispose.
    /// </summary>
    ProductRegistration mantle;

    /// <summary>The world and the framework, then Larder (Awake, Start), then the local player's spawn.</summary>
    public static Sandbox Start(string configFolder, params string[] loadedPlugins)
    {
        var s = new Sandbox();
        // Set before any plug-in component is added, so configuration bound during Awake goes into
        // this folder.
        Paths.ConfigPath = configFolder;
        Directory.CreateDirectory(configFolder);
        // Subscribed before the plug-ins wake, so their start-up lines reach Log.
        ManualLogSource.Logged += s.Logged;
        // Clocks start at 1 with a 0.1-second step, so 300 frames end near 31.
        Time.time = Time.realtimeSinceStartup = 1; Time.deltaTime = .1f;
        s.World = s.Make("_World");
        s.World.AddComponent<ZNet>().m_world = new World { m_name = "Example", m_uid = 4242 };
        s.World.AddComponent<Game>();
        s.World.AddComponent<ZNetScene>();
        s.World.AddComponent<ZoneSystem>();
        s.Items = s.World.AddComponent<ObjectDB>();
        // The arguments are health, stamina, eitr and burn time. RawMeat and MeadBaseTasty stay
        // non-consumable. CookedMeat and Honey qualify as foods for FeastMasterData, and
        // MeadTasty, with only a 600-second SE_Stats, qualifies as a mead.
        var raw = s.Item("RawMeat", 0, 0, 0, 0);
        var cooked = s.Item("CookedMeat", 40, 30, 0, 1200);
        s.Item("Honey", 8, 35, 0, 900);
        s.Item("MeadBaseTasty", 0, 0, 0, 0);
        s.Item("MeadTasty", 0, 0, 0, 0, new SE_Stats { m_name = "Tasty", m_ttl = 600, m_staminaRegenMultiplier = 1.5f });
        s.Station = s.Piece("piece_cookingstation").AddComponent<CookingStation>();
        s.Station.m_name = "$piece_cookingstation";
        s.Station.m_conversion.Add(new CookingStation.ItemConversion { m_from = raw, m_to = cooked, m_cookTime = 25 });
        s.World.GetComponent<ZNetScene>().m_prefabs.Add(s.Station.gameObject);
        s.Fermenter = s.Piece("fermenter").AddComponent<Fermenter>();
        s.Fermenter.m_name = "$piece_fermenter";
        s.Fermenter.m_conversion.Add(new Fermenter.ItemConversion { m_from = s.Items.GetItemPrefab("MeadBaseTasty").GetComponent<ItemDrop>(), m_to = s.Items.GetItemPrefab("MeadTasty").GetComponent<ItemDrop>(), m_producedItems = 6 });
        // Listed as loaded before any plug-in exists, so lookups during Awake find them; a
        // repeated GUID overwrites its own entry.
        foreach (var guid in loadedPlugins.Concat(new[] { "com.cyribex.crucible", "com.cyribex.crucible.ui", LarderPlugin.Guid }))
            Chainloader.PluginInfos[guid] = new PluginInfo { Metadata = new BepInPlugin(guid, guid, "1.0.0") };
        s.Loader = s.Make("BepInEx_Manager");
        s.Loader.AddComponent<Crucible.Plugin>();
        s.Loader.AddComponent<UiPlugin>();
        s.Larder = s.Loader.AddComponent<LarderPlugin>();
        // Start reaches every component on the loader only after all three have woken.
        s.Loader.SendMessage("Start");
        // Made after Larder has started, so Larder's setup is in place when OnSpawned runs.
        var body = s.Piece("Player");
        body.AddComponent<Animator>();
        s.Player = body.AddComponent<Player>();
        s.Player.SetPlayerID(77, "Cook");
        s.Game.m_playerProfile.m_playerID = 77;
        s.Player.GetInventory().AddItem(cooked.gameObject, 5);
        s.Player.GetInventory().AddItem(raw.gameObject, 3);
        s.Player.OnSpawned();
        return s;
    }

    public Game Game => World.GetComponent<Game>();

    /// <summary>
    /// "RawMeat" gets the shared name "$item_rawmeat" and a stack size of 20.
    /// </summary>
    public ItemDrop Item(string name, float health, float stamina, float eitr, float burnTime, StatusEffect effect = null)
    {
        var prefab = Make(name);
        var drop = prefab.AddComponent<ItemDrop>();
        drop.m_itemData.m_dropPrefab = prefab;
        var shared = drop.m_itemData.m_shared;
        shared.m_name = "$item_" + name.ToLowerInvariant();
        shared.m_maxStackSize = 20;
        shared.m_food = health; shared.m_foodStamina = stamina; shared.m_foodEitr = eitr; shared.m_foodBurnTime = burnTime;
        shared.m_consumeStatusEffect = effect;
        // Positive health or stamina, or a status effect, makes the item Consumable; eitr alone
        // does not.
        if (health > 0 || stamina > 0 || effect != null) shared.m_itemType = ItemDrop.ItemData.ItemType.Consumable;
        Items.m_items.Add(prefab);
        World.GetComponent<ZNetScene>().m_prefabs.Add(prefab);
        return drop;
    }

    public GameObject Piece(string name)
    {
        var piece = Make(name);
        piece.AddComponent<ZNetView>();
        return piece;
    }

    GameObject Make(string name)
    {
        var made = new GameObject(name);
        objects.Add(made);
        return made;
    }

    void Logged(string source, LogLevel level, string message) => Log.Add(level + " " + source + ": " + message);

    /// <summary>Advances time and sends Update to the loader and every world object.</summary>
    public void Frames(int count, float dt = .1f)
    {
        for (int frame = 0; frame < count; frame++)
        {
            Time.deltaTime = dt; Time.time += dt; Time.realtimeSinceStartup += dt;
            // A snapshot, so objects made during an Update don't change the list being walked;
            // destroyed objects test false and are skipped.
            foreach (var made in objects.ToArray())
                if (made) made.SendMessage("Update");
        }
    }

    /// <summary>Plays the Mantle plug-in: its food slots are these inventory cells.</summary>
    public void MantleFoodSlots(params (int x, int y)[] cells)
    {
        // The previous registration is released first, so only one Mantle product exists at a
        // time.
        mantle?.Dispose();
        mantle = Crucible.Plugin.Services.Register(new ProductMetadata("com.cyribex.mantle", "Mantle", new System.Version(1, 0), new System.Version(0, 1), new System.Version(0, 1), MultiplayerPolicy.AdminOnly, "Hearth"));
        mantle.AddCapability("cyribex.mantle.foodslots", new System.Version(1, 0),
            new Func<IReadOnlyList<Tuple<int, int>>>(() => cells.Select(cell => Tuple.Create(cell.x, cell.y)).ToList()));
    }

    /// <summary>The lines of a capability that Larder registered with the framework.</summary>
    public T Capability<T>(string id) where T : class =>
        Crucible.Plugin.Services.Capabilities.TryResolve(id, new System.Version(1, 0), out T provider) ? provider : null;

    /// <summary>
    /// A patch counts as Larder's when any owner ID starts with Larder's GUID, so IDs that extend
    /// it also count.
    /// </summary>
    public static IEnumerable<string> LarderPatches() => Harmony.GetAllPatchedMethods()
        .Where(method => Harmony.GetPatchInfo(method).Owners.Any(owner => owner.StartsWith(LarderPlugin.Guid, StringComparison.Ordinal)))
        .Select(method => method.DeclaringType.Name + "." + method.Name);

    /// <summary>OnDestroy for the plug-ins (Larder first), then the world.</summary>
    public void Dispose()
    {
        // Larder goes first, so its OnDestroy runs while the world and the framework still exist.
        if (Larder) UnityEngine.Object.Destroy(Larder);
        mantle?.Dispose();
        foreach (var made in objects.AsEnumerable().Reverse())
            if (made) UnityEngine.Object.Destroy(made);
        ManualLogSource.Logged -= Logged;
        Chainloader.PluginInfos.Clear();
    }
}

public static class Program
{
    public static int Main(string[] args)
    {
        string folder = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "larder-example-" + Guid.NewGuid().ToString("N"));
        var sandbox = Sandbox.Start(folder);
        sandbox.MantleFoodSlots((0, 0));
        // 300 frames of 0.1 seconds make 30 seconds, past the station's 25-second cook time.
        sandbox.Frames(300);
        Console.WriteLine("== What Larder logged");
        foreach (var line in sandbox.Log.Where(line => line.Contains("Larder"))) Console.WriteLine(line);
        Console.WriteLine("== cyribex.diagnostics." + LarderPlugin.Guid);
        foreach (var line in sandbox.Capability<Func<IReadOnlyList<string>>>("cyribex.diagnostics." + LarderPlugin.Guid)()) Console.WriteLine(line);
        Console.WriteLine("== Player: stamina " + sandbox.Player.m_stamina + ", foods " + string.Join(", ", sandbox.Player.GetFoods().Select(food => food.m_item.m_shared.m_name)));
        sandbox.Dispose();
        // Checked after Dispose; any Larder patch that remains makes the exit code 1.
        var left = Sandbox.LarderPatches().ToList();
        Console.WriteLine(left.Count == 0 ? "== Every Larder patch is off again." : "== Larder patches left: " + string.Join(", ", left));
        return left.Count == 0 ? 0 : 1;
    }
}
