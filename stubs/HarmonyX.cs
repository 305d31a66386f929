// Stand-in for HarmonyX's PatchAll(Type), which Lib.Harmony lacks: hands on to Lib.Harmony.

namespace HarmonyLib;

public static class HarmonyXExtensions
{
    public static void PatchAll(this Harmony harmony, Type type) => harmony.CreateClassProcessor(type).Patch();
}
