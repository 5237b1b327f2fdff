// Stand-in for Jotunn, the modding library: its GUID, which a plug-in names as its dependency.
namespace Jotunn;

public static class Main
{
    public const string ModGuid = "com.jotunn.jotunn";
}
