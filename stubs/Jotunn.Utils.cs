// Stand-in for Jotunn's network compatibility attribute, which tells which peers may join.
using System;

namespace Jotunn.Utils;

public enum CompatibilityLevel
{
    NotEnforced,
    VersionCheckOnly,
    EveryoneMustHaveMod
}

public enum VersionStrictness
{
    None,
    Major,
    Minor,
    Patch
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
