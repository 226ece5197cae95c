/*
 * Loads the plugin onto a bare game object as the mod loader would, and checks the whole cycle.
 * The config file is written with each setting's default, and a value edited in the file is read
 * on the next load and used by Update. Destroying the object removes every Harmony patch under the
 * plugin's GUID. Test parallelization is turned off for the assembly, as the tests share the
 * game's static state and this config file.
 */
using System.IO;
using HarmonyLib;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DropCounter.Tests;

public class PluginTests
{
    [Fact]
    public void LoadBindsTheConfigFileAndPatchesUntilUnloaded()
    {
        var path = Path.Combine("BepInEx", "config", "zenmeria.dropcounter.cfg");
        // With no file left over, the load must write one from the defaults.
        if (File.Exists(path)) File.Delete(path);
        Player.m_localPlayer = new GameObject("Tester").AddComponent<Player>();
        var loader = new GameObject("Loader");
        loader.AddComponent<Plugin>();
        var written = File.ReadAllText(path);
        Assert.Contains("[General]", written);
        Assert.Contains("# Shows or hides the drop counter list.\nToggleKey = F10", written);
        Assert.Contains("ShowInventoryButton = True", written);
        Assert.Contains("[Ownership]", written);
        Assert.Contains("ShowOwnerTag = True", written);
        Assert.Contains("ShowNotYoursMessage = True", written);
        Object.Destroy(loader);

        // An edited value is the one used: F9 now opens the window, and the patch blocks input.
        File.WriteAllText(path, written.Replace("ToggleKey = F10", "ToggleKey = F9"));
        loader = new GameObject("Loader");
        loader.AddComponent<Plugin>();
        Assert.Equal(KeyCode.F9, Plugin.ToggleKey.Value);
        ZInput.m_keyDown = KeyCode.F9;
        loader.SendMessage("Update");
        ZInput.m_keyDown = KeyCode.None;
        // TextInput.IsVisible itself returns false, so true here can only come from the plugin's
        // patch while its window is open.
        Assert.True(TextInput.IsVisible());

        // Unloading removes every patch: on the frame the window closed, a patch would still block.
        Object.Destroy(loader);
        // False again means the patch no longer runs once the loader is destroyed.
        Assert.False(TextInput.IsVisible());
        Assert.False(Harmony.HasAnyPatches(Plugin.Guid));
        Player.m_localPlayer = null;
        File.Delete(path);
    }
}
