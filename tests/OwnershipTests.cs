/*
 * Drives the example host through Session to check two ownership features. Health bars of
 * creatures with a rare drop are tagged with who runs them. A rare creature killed while another
 * game owns it shows a center message. Each feature turns off with its config setting.
 */
using System.Linq;
using HarmonyLib;
using Xunit;

namespace DropCounter.Tests;

public class OwnershipTests
{
    [Fact]
    public void HealthBarsOfCreaturesWithARareDropNameTheirOwner()
    {
        using var game = new Session();
        game.Run("prefab Yak YakHorn 0.1", "prefab Ox OxHide 0.5 flat", "player 42 Astrid", "server 7", "login Ada",
            "spawn Yak", "spawn Yak 1 0", "spawn Yak 1 42", "spawn Yak 1 7", "spawn Yak 1 99", "spawn Ox", "spawn Yak 3");
        // Owner 1 is this game's session, 0 no one, 42 a listed player, 7 the server peer and 99
        // no listed player; the Ox's 0.5 drop and the level 3 Yak's 0.1 doubled twice to 0.4 are
        // over 0.3, so those bars keep the plain name.
        Assert.Equal("[bar] Yak [you]\n[bar] Yak [nobody]\n[bar] Yak [Astrid]\n[bar] Yak [server]\n[bar] Yak [another player]\n"
            + "[bar] Ox\n[bar] Yak\n", game.Run("frame").Replace("> frame\n", ""));
        Plugin.ShowOwnerTag.Value = false;
        Assert.EndsWith("[bar] Yak\n", game.Run("spawn Yak 1 42", "frame"));
    }

    [Fact]
    public void ARareCreatureDyingOnAnotherGameShowsWhoRunsIt()
    {
        using var game = new Session();
        game.Run("prefab Elk ElkAntler 0.1", "prefab Hen HenEgg 0.5 flat", "player 42 Astrid", "login Ada",
            "spawn Elk 1 42", "spawn Elk", "spawn Hen 1 42", "spawn Elk 1 42", "spawn Elk 1 42");
        Assert.Contains("[Center] Elk is run by Astrid: your count did not move", game.Run("kill Elk"));
        // Kill takes the oldest live Elk, now the one this game owns, and the Hen's 0.5 drop is
        // not rare.
        Assert.DoesNotContain("[Center]", game.Run("kill Elk", "kill Hen"));
        // The last elk leaves the scene alive.
        var scene = ZNetScene.instance;
        Assert.DoesNotContain("[Center]", Session.Output(() =>
            AccessTools.Method(typeof(ZNetScene), "OnZDODestroyed").Invoke(scene, [scene.m_instances.Keys.Last()])));
        Plugin.ShowNotYoursMessage.Value = false;
        Assert.DoesNotContain("[Center]", game.Run("kill Elk"));
    }
}
