/*
 * Checks Tracker's tallies per drop key through the example host. A rare drop's kill without the
 * item adds one kill since the last drop, while a kill that drops it sets that back to zero and
 * adds a drop. The tallies are kept in the logged-in player's custom data as key,kills,drops
 * entries joined by semicolons, and are read again on login. Kills go uncounted with no player, in
 * a NoPseudoDrops world, or while the console's pseudo test is on.
 */
using System.Linq;
using Xunit;

namespace DropCounter.Tests;

public class TrackerTests
{
    private const string DataKey = "zenmeria.DropCounter.tally";

    [Fact]
    public void KillsAreCountedAndSavedPerCharacter()
    {
        using var game = new Session();
        var key = Session.Key("HareFoot", 0.1f);
        game.Run("prefab Hare HareFoot 0.1 flat", "login Ada", "spawn Hare", "spawn Hare");
        // Seeded at 2, the counter makes this kill miss and drops to 1, since the item falls only
        // where the counter stands at 1 or less.
        CharacterDrop.s_pseudoCounter[key] = 2;
        game.Run("kill Hare");
        Assert.Equal($"{key},1,0", Player.m_localPlayer.m_customData[DataKey]);
        // The counter now stands at 1: this kill drops the item.
        Assert.Contains("Hare dropped: HareFoot", game.Run("kill Hare"));
        Assert.Equal($"{key},0,1", Player.m_localPlayer.m_customData[DataKey]);
        game.Run("logout", "login Bo");
        // Bo has no saved entry, so the tallies start empty; logging Ada in again loads her one
        // drop back.
        Assert.Empty(Tracker.Tallies);
        game.Run("logout", "login Ada");
        Assert.Equal(1, Tracker.Tallies[key].Drops);
    }

    [Fact]
    public void AFirstKillWithNoCounterIsAHitOnlyWhenTheItemDropped()
    {
        using var game = new Session();
        game.Run("prefab Newt NewtEye 0.3 flat", "login Ada", "spawn Newt");
        // With no counter yet the game draws a random one, so the item may or may not fall; the
        // tally must match whichever happened.
        var dropped = game.Run("kill Newt").Contains("NewtEye");
        var tally = Tracker.Tallies[Session.Key("NewtEye", 0.3f)];
        Assert.Equal(dropped ? 1 : 0, tally.Drops);
        Assert.Equal(dropped ? 0 : 1, tally.KillsSinceDrop);
    }

    [Fact]
    public void NothingCountsWithoutPlayerInANoPseudoDropsWorldOrUnderThePseudoTest()
    {
        using var game = new Session();
        game.Run("prefab Mole MoleClaw 0.2 flat", "spawn Mole", "kill Mole");
        Assert.Empty(Tracker.Tallies);
        game.Run("login Ada", "nopseudo on", "spawn Mole", "kill Mole", "nopseudo off");
        Assert.Empty(Tracker.Tallies);
        Terminal.m_showTests = true;
        Terminal.m_testList["pseudo"] = "on";
        game.Run("spawn Mole", "kill Mole");
        Terminal.m_showTests = false;
        Terminal.m_testList.Clear();
        Assert.Empty(Tracker.Tallies);
        game.Run("spawn Mole", "kill Mole");
        Assert.Single(Tracker.Tallies);
    }

    [Fact]
    public void SavedEntriesThatAreNotThreeIntegersAreSkipped()
    {
        using var game = new Session();
        game.Run("login Ada");
        // Only 5,1,2 and 10,0,3 are exactly three integers; the others have a word, too few or too
        // many fields, and the third field is read as the drop count.
        Player.m_localPlayer.m_customData[DataKey] = "5,1,2;bad;6,1;7,x,1;8,3,4,9;10,0,3";
        game.Run("logout", "login Ada");
        Assert.Equal([5, 10], Tracker.Tallies.Keys.Order());
        Assert.Equal(3, Tracker.Tallies[10].Drops);
    }
}
