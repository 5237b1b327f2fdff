// Stand-in for the config-manager tags that Jotunn reads: an admin-only entry is the server's.
public sealed class ConfigurationManagerAttributes
{
    public bool? IsAdminOnly;
}
