/*
 * Stand-in for the loader's Harmony fork: Lib.Harmony has no UnpatchSelf, so it hands on to
 * UnpatchAll with the instance's own id, which removes every patch that instance applied.
 */
namespace HarmonyLib;

public static class HarmonyUnpatchSelf
{
    public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
}
