// The two members of BepInEx's Harmony that the plug-in calls and Lib.Harmony lacks, added over
// Lib.Harmony, which does the patching.
using System.Reflection;

namespace HarmonyLib;

public static class HarmonyXMembers
{
    extension(Harmony)
    {
        /// <summary>A Harmony with this id that has applied every patch class of the assembly.</summary>
        public static Harmony CreateAndPatchAll(Assembly assembly, string harmonyInstanceId)
        {
            Harmony harmony = new Harmony(harmonyInstanceId);
            harmony.PatchAll(assembly);
            return harmony;
        }
    }

    extension(Harmony harmony)
    {
        /// <summary>Removes only the patches made under this instance's id.</summary>
        public void UnpatchSelf() => harmony.UnpatchAll(harmony.Id);
    }
}
