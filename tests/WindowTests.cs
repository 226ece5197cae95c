/*
 * Drives a scripted game Session with text commands and checks the printed drop counter window:
 * what opens and closes it, which rows it lists, how the filter narrows them, how text input
 * visibility trails a close by one frame, and that its text follows the game language. Each test
 * builds and disposes its own Session, and some seed CharacterDrop.s_pseudoCounter directly.
 */
using Xunit;

namespace DropCounter.Tests;

public class WindowTests
{
    [Fact]
    public void TheKeyOpensTheWindowWithCountersAndTallies()
    {
        using var game = new Session();
        game.Run("prefab Crab CrabShell 0.05 flat", "login Ada", "spawn Crab");
        // The counter is seeded to 3, and after one kill the row reads "in 2 kills".
        CharacterDrop.s_pseudoCounter[Session.Key("CrabShell", 0.05f)] = 3;
        var output = game.Run("kill Crab", "key F10");
        Assert.Contains("Catalogued 1 pseudo-random drop counters.", output);
        Assert.Contains("== Drop counter ==", output);
        Assert.Contains("CrabShell | Crab | 5% | in 2 kills | 1 | 0", output);
        Assert.DoesNotContain("==", game.Run("key F10"));
    }

    [Fact]
    public void RowsListTheCatalogWithSourcesAndNextKills()
    {
        using var game = new Session();
        game.Run("prefab Ant Gem 0.05 flat", "prefab Bat Gem 0.05 flat", "prefab Cat Gem 0.05 flat", "prefab Dog Gem 0.05 flat",
            "prefab Eel Gem 0.05 flat", "prefab Fox FoxTail 0.05", "login Ada");
        // Keys at 10% and 20% differ from the prefab's 5%, so they become extra Fox rows marked
        // "*" and "**". A value of 1 reads "next kill" and 4 reads "in 4 kills".
        CharacterDrop.s_pseudoCounter[Session.Key("FoxTail", 0.1f)] = 1;
        CharacterDrop.s_pseudoCounter[Session.Key("FoxTail", 0.2f)] = 4;
        var started = game.Run("key F10");
        Assert.Contains("FoxTail | Fox * | 10% | next kill | - | -\nFoxTail | Fox ** | 20% | in 4 kills | - | -\nDrops:", started);
        // With the filter off, unstarted entries follow with the range "1-40". Five Gem sources
        // shorten to four names and "+1".
        Assert.Contains("FoxTail | Fox * | 10% | next kill | - | -\nFoxTail | Fox ** | 20% | in 4 kills | - | -\n"
            + "FoxTail | Fox | 5% | 1-40 | - | -\nGem | Ant, Bat, Cat, Dog +1 | 5% | 1-40 | - | -\n", game.Run("click Only started counters"));
        // The filter matches source names without regard to case.
        var bySource = game.Run("type dog");
        Assert.Contains("Gem |", bySource);
        Assert.DoesNotContain("FoxTail |", bySource);
        var byItem = game.Run("type TAIL");
        Assert.Contains("FoxTail | Fox |", byItem);
        Assert.DoesNotContain("Gem |", byItem);
        // Clears the filter text and turns the started filter back on. The notice appears once
        // NoPseudoDrops is set and a frame passes.
        Assert.Contains("This world has NoPseudoDrops", game.Run("type", "click Only started counters", "nopseudo on", "frame"));
    }

    [Fact]
    public void TheWindowOpensAndClosesOnlyWhenItShould()
    {
        using var game = new Session();
        game.Run("login Ada");
        Assert.DoesNotContain("==", game.Run("chat", "key F10", "chat"));
        // An open console blocks the key as well.
        Console.m_visible = true;
        Assert.DoesNotContain("==", game.Run("key F10"));
        Console.m_visible = false;
        Assert.Contains("== Drop counter ==", game.Run("inventory", "click Drop counter", "inventory"));
        Assert.DoesNotContain("==", game.Run("key Escape"));
        game.Run("key F10", "click Close");
        Assert.DoesNotContain("==", game.Run("frame"));
        // Logging out while the window is open leaves it closed after the next login.
        game.Run("key F10", "logout", "frame", "login Ada");
        Assert.DoesNotContain("==", game.Run("frame"));
        Plugin.ShowInventoryButton.Value = false;
        Assert.DoesNotContain("Drop counter", game.Run("inventory", "frame", "inventory"));
    }

    [Fact]
    public void TextInputReadsVisibleWhileTheWindowIsOpenAndOnTheFrameItClosed()
    {
        using var game = new Session();
        game.Run("login Ada", "frame");
        Assert.False(TextInput.IsVisible());
        game.Run("key F10");
        Assert.True(TextInput.IsVisible());
        // After this second press closes the window, TextInput still reads visible until the next
        // frame.
        game.Run("key F10");
        Assert.True(TextInput.IsVisible());
        game.Run("frame");
        Assert.False(TextInput.IsVisible());
    }

    [Fact]
    public void EveryTextIsInSpanishWhenTheGameIs()
    {
        using var game = new Session();
        var output = game.Run("login Ada", "lang Spanish", "key F10");
        Assert.Contains("== Contador de drops ==", output);
        Assert.Contains("Filtro | [] | [x] Solo contadores iniciados | (Cerrar)", output);
        Assert.Contains("Aún no hay contadores.", output);
    }
}
