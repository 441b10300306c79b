// Stand-in for Jotunn: the network-compatibility attribute and its enums (plain); Jotunn.Managers only anchors the namespace.
using System;

namespace Jotunn.Utils
{
    public enum CompatibilityLevel
    {
        NotEnforced,
        OnlySyncWhenInstalled,
        EveryoneMustHaveMod,
        ClientMustHaveMod,
        ServerMustHaveMod,
        VersionCheckOnly,
    }

    public enum VersionStrictness
    {
        None,
        Major,
        Minor,
        Patch,
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class NetworkCompatibilityAttribute : Attribute
    {
        public NetworkCompatibilityAttribute(CompatibilityLevel enforceModOnClients, VersionStrictness enforceSameVersion)
        {
            EnforceModOnClients = enforceModOnClients;
            EnforceSameVersion = enforceSameVersion;
        }

        public CompatibilityLevel EnforceModOnClients { get; }
        public VersionStrictness EnforceSameVersion { get; }
    }
}

namespace Jotunn.Managers
{
    // Only anchors the namespace for `using Jotunn.Managers;`.
    public static class ManagersNamespace
    {
        public const string Name = "Jotunn.Managers";
    }
}
