using System;
using System.IO;

namespace DropCounter.Tests;

// The example's host with the mod loaded, driven by the same commands a user types.
internal sealed class Session : IDisposable
{
    private readonly Host _host;

    public Session()
    {
        // Counters left by other tests would show as rows of their own.
        CharacterDrop.s_pseudoCounter.Clear();
        _host = new Host();
    }

    // The game's pseudo counter key of a drop: the item's hash plus its chance x 1000.
    public static int Key(string item, float chance) => item.GetStableHashCode() + (int)(chance * 1000f);

    // What the commands printed.
    public string Run(params string[] commands) => Output(() => Array.ForEach(commands, c => _host.Run(c)));

    public static string Output(Action action)
    {
        var console = System.Console.Out;
        var output = new StringWriter();
        System.Console.SetOut(output);
        try { action(); }
        finally { System.Console.SetOut(console); }
        return output.ToString();
    }

    public void Dispose() => Output(_host.Quit);
}
