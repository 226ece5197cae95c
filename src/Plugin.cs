/*
 * Entry point: binds the four settings, applies every Harmony patch in the assembly and forwards
 * Unity's per-frame Update and OnGUI calls to the window. The patches and the window read the
 * static fields, so the fields are filled before PatchAll runs.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace DropCounter;

[BepInPlugin(Guid, Name, Version)]
public class Plugin : BaseUnityPlugin
{
    public const string Guid = "zenmeria.dropcounter";
    public const string Name = "DropCounter";
    public const string Version = "1.0.0";

    internal static ManualLogSource Log = null!;
    internal static ConfigEntry<KeyCode> ToggleKey = null!;
    internal static ConfigEntry<bool> ShowInventoryButton = null!;
    internal static ConfigEntry<bool> ShowOwnerTag = null!;
    internal static ConfigEntry<bool> ShowNotYoursMessage = null!;

    private Harmony? _harmony;

    private void Awake()
    {
        // Log is set first so that later code, such as the catalog build, can write to it.
        Log = Logger;
        ToggleKey = Config.Bind("General", "ToggleKey", KeyCode.F10, "Shows or hides the drop counter list.");
        ShowInventoryButton = Config.Bind("General", "ShowInventoryButton", true, "Draw a 'Drop counter' button in the top-left corner while the inventory is open.");
        ShowOwnerTag = Config.Bind("Ownership", "ShowOwnerTag", true, "Append [owner] to the health-bar name of creatures with a rare drop: only kills your game owns advance your counters.");
        ShowNotYoursMessage = Config.Bind("Ownership", "ShowNotYoursMessage", true, "Show a center message when a creature with a rare drop dies on another player's game.");
        _harmony = new(Guid);
        _harmony.PatchAll(typeof(Plugin).Assembly);
    }

    private void Update() => Window.Update();
    private void OnGUI() => Window.OnGUI();

    private void OnDestroy()
    {
        // Closing first clears the open state that the input-blocking patch reads. Unpatching then
        // removes every patch applied in Awake.
        Window.Close();
        _harmony?.UnpatchSelf();
    }
}
