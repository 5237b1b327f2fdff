// Stand-in for the platform layer (Splatform): a local user that is signed out unless the host
// signs one in, and a user-generated-content privilege that is granted unless the host denies it.
namespace Splatform;

public enum Privilege
{
    UserGeneratedContent
}

public readonly record struct PrivilegeResult(int Code)
{
    public static readonly PrivilegeResult Granted = new(0);
    public static readonly PrivilegeResult Denied = new(1);
    public static readonly PrivilegeResult Platform_Failed_NotInitialized = new(2);

    public bool IsGranted() => this == Granted;
}

public enum UGCType
{
    Text
}

public readonly record struct PlatformUserID(string Id)
{
    public override string ToString() => Id ?? "";
}

public interface ILocalUser
{
    bool IsSignedIn { get; }
    PlatformUserID PlatformUserID { get; }
}

public interface IDistributionPlatform
{
    ILocalUser LocalUser { get; }
    PrivilegeProvider PrivilegeProvider { get; }
    UIProvider UIProvider { get; }
}

public class LocalUser : ILocalUser
{
    public bool IsSignedIn { get; set; }
    public PlatformUserID PlatformUserID { get; set; }
}

public class PrivilegeProvider
{
    public bool m_denied;

    public PrivilegeResult CheckPrivilege(Privilege privilege) => m_denied ? PrivilegeResult.Denied : PrivilegeResult.Granted;
}

public class UIProvider
{
    public ResolvePrivilegeUI ResolvePrivilege = new();
}

/// <summary>The platform's dialog for a missing privilege; it keeps what it was last asked.</summary>
public class ResolvePrivilegeUI
{
    public Privilege? m_opened;

    public void Open(Privilege privilege, PrivilegeResult result) => m_opened = privilege;
}

public class DistributionPlatform : IDistributionPlatform
{
    public LocalUser LocalUser { get; } = new();
    public PrivilegeProvider PrivilegeProvider { get; } = new();
    public UIProvider UIProvider { get; } = new();

    ILocalUser IDistributionPlatform.LocalUser => LocalUser;
}

public static class PlatformManager
{
    public static DistributionPlatform DistributionPlatform { get; } = new();
}
