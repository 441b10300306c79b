// Working replacement of the companion framework ZalraRia.Cyribex.Crucible (written from Larder's callers): products, capabilities, step-aside, authority, headless, log.
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Bootstrap;
using BepInEx.Logging;
using UnityEngine;

namespace ZalraRia.Cyribex.Crucible;

public enum MultiplayerPolicy { AdminOnly }

public enum ConfigScope { Local, ClientLocal, Individual, Synced, MasterOnly, Cheats }

public sealed class ProductMetadata
{
    public ProductMetadata(string guid, string name, Version version, Version contractVersion, Version minimumContractVersion, MultiplayerPolicy policy, string family)
    {
        Guid = guid ?? throw new ArgumentNullException(nameof(guid));
        Name = name;
        Version = version;
        ContractVersion = contractVersion;
        MinimumContractVersion = minimumContractVersion;
        Policy = policy;
        Family = family;
    }

    public string Guid { get; }
    public string Name { get; }
    public Version Version { get; }
    public Version ContractVersion { get; }
    public Version MinimumContractVersion { get; }
    public MultiplayerPolicy Policy { get; }
    public string Family { get; }
}

public sealed class ProductRegistration : IDisposable
{
    private readonly CrucibleServices services;
    private readonly List<CapabilityProvider> capabilities = new();
    private bool disposed;

    internal ProductRegistration(ProductMetadata metadata, CrucibleServices services)
    {
        Metadata = metadata;
        this.services = services;
    }

    public ProductMetadata Metadata { get; }

    public IDisposable AddCapability(string capabilityId, Version version, Delegate provider)
    {
        if (disposed) throw new ObjectDisposedException(nameof(ProductRegistration));
        var entry = new CapabilityProvider(Metadata.Guid, capabilityId, version, provider ?? throw new ArgumentNullException(nameof(provider)), services.Capabilities);
        services.Capabilities.Add(entry);
        capabilities.Add(entry);
        return entry;
    }

    public void Dispose()
    {
        if (disposed) return;
        disposed = true;
        foreach (var capability in capabilities) capability.Dispose();
        capabilities.Clear();
        services.Remove(this);
    }
}

public sealed class CapabilityProvider : IDisposable
{
    private readonly CapabilityService service;

    internal CapabilityProvider(string owner, string capabilityId, Version version, Delegate provider, CapabilityService service)
    {
        Owner = owner;
        CapabilityId = capabilityId;
        Version = version;
        Provider = provider;
        this.service = service;
    }

    public string Owner { get; }
    public string CapabilityId { get; }
    public Version Version { get; }
    public Delegate Provider { get; }

    public void Dispose() => service.Remove(this);
}

public sealed class CapabilityService
{
    private readonly List<CapabilityProvider> providers = new();

    public IReadOnlyList<CapabilityProvider> Providers(string capabilityId) =>
        providers.Where(p => p.CapabilityId == capabilityId).ToArray();

    /// <summary>Resolves the newest provider at or above the minimum version whose delegate is a T.</summary>
    public bool TryResolve<T>(string capabilityId, Version minimumVersion, out T provider) where T : class
    {
        provider = providers
            .Where(p => p.CapabilityId == capabilityId && (minimumVersion == null || p.Version >= minimumVersion))
            .OrderByDescending(p => p.Version)
            .Select(p => p.Provider as T)
            .FirstOrDefault(p => p != null);
        return provider != null;
    }

    internal void Add(CapabilityProvider provider) => providers.Add(provider);
    internal void Remove(CapabilityProvider provider) => providers.Remove(provider);
}

public sealed class SourceMod
{
    public SourceMod(string guid, string name)
    {
        Guid = guid ?? throw new ArgumentNullException(nameof(guid));
        Name = name;
    }

    public string Guid { get; }
    public string Name { get; }
}

public sealed class StepAsideService
{
    private readonly Dictionary<string, (string Description, SourceMod[] Sources)> declared = new();

    public IReadOnlyList<SourceMod> Declared(string sourceId) =>
        sourceId != null && declared.TryGetValue(sourceId, out var d) ? d.Sources : Array.Empty<SourceMod>();

    internal void Declare(string sourceId, string description, IEnumerable<SourceMod> sources)
    {
        if (declared.ContainsKey(sourceId)) throw new InvalidOperationException("Step-aside already declared: " + sourceId);
        declared.Add(sourceId, (description, sources.ToArray()));
    }
}

public static class CyribexStepAside
{
    public static void Declare(string sourceId, string description, IEnumerable<SourceMod> sources) =>
        Plugin.Services.StepAside.Declare(sourceId, description, sources);

    /// <summary>True when any plug-in declared for the id is loaded.</summary>
    public static bool ShouldYield(string sourceId) =>
        Plugin.Services.StepAside.Declared(sourceId).Any(s => Chainloader.PluginInfos.ContainsKey(s.Guid));
}

public sealed class AuthorityDecision
{
    internal AuthorityDecision(bool allowed, bool requiresServerAmendment, string reason)
    {
        Allowed = allowed;
        RequiresServerAmendment = requiresServerAmendment;
        Reason = reason;
    }

    public bool Allowed { get; }
    public bool RequiresServerAmendment { get; }
    public string Reason { get; }
}

public static class CyribexAuthority
{
    public static bool ProductActive(string productId, out string reason)
    {
        bool active = Plugin.Services.IsRegistered(productId);
        reason = active ? "registered" : "not registered: " + productId;
        return active;
    }

    public static AuthorityDecision Decide(string productId, ConfigScope scope, bool gameplay)
    {
        if (scope == ConfigScope.Local || scope == ConfigScope.ClientLocal)
            return new AuthorityDecision(true, false, "allowed: local setting");
        if (Plugin.Session.Role != SessionRole.Client)
            return new AuthorityDecision(true, false, "allowed: local authority");
        if (scope == ConfigScope.Synced)
            return new AuthorityDecision(true, true, "allowed through a server amendment");
        return new AuthorityDecision(false, false, "blocked: " + scope + " belongs to the server");
    }
}

public static class CyribexHeadless
{
    public static bool IsHeadless => Application.isBatchMode;
    public static bool AllowsUi => !IsHeadless;
}

public sealed class CyribexLog
{
    private readonly ManualLogSource source;

    private CyribexLog(ManualLogSource source, string name)
    {
        this.source = source ?? throw new ArgumentNullException(nameof(source));
        Name = name;
    }

    public string Name { get; }

    public static CyribexLog For(ManualLogSource source, string name) => new CyribexLog(source, name);

    public void Verbose(string message) => source.LogDebug(message);
    public void Info(string message) => source.LogInfo(message);
    public void Warning(string message) => source.LogWarning(message);
    public void Error(string message) => source.LogError(message);
}
