/*
 * Draws an IMGUI window listing every drop counter with its item, sources, chance, kills until the
 * next drop, kills since the last drop and drops seen. Plugin forwards Update, which handles the
 * toggle key and Escape, and OnGUI, which scales the GUI to the screen and draws the window
 * through Draw. Rows joins three sources on each call: the catalog for names and chances, the
 * game's live pseudo counters for the next drop, and the tracker's saved tallies. The open flag
 * and the frame of the last close feed a patch that makes the game see a visible text input, which
 * keeps typed keys away from the game.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace DropCounter;

internal static class Window
{
    private const int WindowId = 0x44524F50; // "DROP"
    private static bool _open;
    /// <summary>
    /// -1 matches no frame, so nothing is blocked before the first close.
    /// </summary>
    private static int _closedFrame = -1;
    private static string _filter = "";
    /// <summary>
    /// On by default, so only counters that the game or the tracker already holds are listed, not
    /// the whole catalog.
    /// </summary>
    private static bool _startedOnly = true;
    private static Vector2 _scroll;
    private static GUIStyle? _window, _row, _soon, _head, _hint, _stripe;

    private static bool Blocking => _open || Time.frameCount == _closedFrame;

    internal static void Close()
    {
        // Closing only from the open state keeps _closedFrame at the frame of a real close.
        if (!_open) return;
        _open = false;
        _closedFrame = Time.frameCount; // text input stays blocked for the rest of this frame
    }

    internal static void Update()
    {
        // Leaving the world or logging out closes the window, and nothing else is handled without
        // a player.
        if (Player.m_localPlayer == null)
        {
            Close();
            return;
        }
        if (_open && ZInput.GetKeyDown(KeyCode.Escape))
        {
            Close();
            return;
        }
        // The key always closes an open window, but it opens the window only while neither the
        // console nor chat is taking typed input.
        if (ZInput.GetKeyDown(Plugin.ToggleKey.Value)
            && (_open || (!Console.IsVisible() && (Chat.instance == null || !Chat.instance.HasFocus()))))
        {
            if (_open) Close();
            else _open = true;
        }
    }

    internal static void OnGUI()
    {
        if (Player.m_localPlayer == null) return;
        // Styles are built on the first OnGUI call, because they copy GUI.skin, and are reused
        // after that. _row doubles as the marker that all of them exist.
        if (_row is null)
        {
            var back = Solid(new Color(0.07f, 0.07f, 0.08f, 0.96f));
            _window = new(GUI.skin.window) { fontSize = 16, fontStyle = FontStyle.Bold };
            _window.normal.background = _window.onNormal.background = back;
            _window.normal.textColor = _window.onNormal.textColor = new(1f, 0.82f, 0.45f);
            _row = new(GUI.skin.label) { fontSize = 15, wordWrap = false };
            _row.normal.textColor = new(0.93f, 0.93f, 0.93f);
            _soon = new(_row) { fontStyle = FontStyle.Bold };
            _soon.normal.textColor = new(0.45f, 0.95f, 0.45f);
            _head = new(_row) { fontStyle = FontStyle.Bold };
            _head.normal.textColor = new(1f, 0.82f, 0.45f);
            _hint = new(GUI.skin.label) { fontSize = 13, wordWrap = true };
            _hint.normal.textColor = new(0.72f, 0.72f, 0.72f);
            _stripe = new() { margin = new(), padding = new() };
            _stripe.normal.background = Solid(new(1, 1, 1, 0.06f));
        }
        var matrix = GUI.matrix;
        // Layout uses 1080-line units: a 2160-line screen gives scale 2, while smaller screens
        // keep scale 1 and are not shrunk.
        var scale = Mathf.Max(1f, Screen.height / 1080f);
        GUI.matrix = Matrix4x4.Scale(new Vector3(scale, scale, 1f));
        if (!_open && Plugin.ShowInventoryButton.Value && InventoryGui.IsVisible() && GUI.Button(new Rect(12, 12, 130, 28), Lang.T("Drop counter", "Contador de drops")))
            _open = true;
        if (_open)
        {
            // On a 1920x1080 screen the window is 900 wide and min(700, 918) = 700 tall, centred
            // in scaled space.
            var width = Mathf.Min(900f, Screen.width / scale - 40f);
            var height = Mathf.Min(700f, Screen.height / scale * 0.85f);
            var rect = new Rect((Screen.width / scale - width) / 2f, (Screen.height / scale - height) / 2f, width, height);
            GUILayout.Window(WindowId, rect, Draw, Lang.T("Drop counter", "Contador de drops"), _window);
        }
        // The previous matrix is restored so that GUI drawn after this call is not scaled.
        GUI.matrix = matrix;
    }

    private static List<Row> Rows()
    {
        var catalog = Catalog.ByKey;
        var tallies = Tracker.Tallies;
        // With "started only", keys of the live pseudo counters and of the saved tallies can
        // overlap, so the set removes duplicates. Otherwise every catalog key is listed.
        var keys = new HashSet<int>(_startedOnly ? [.. CharacterDrop.s_pseudoCounter.Keys, .. tallies.Keys] : catalog.Keys);
        var filter = _filter.Trim();
        var rows = new List<Row>();
        foreach (var key in keys)
        {
            catalog.TryGetValue(key, out var info); // uncatalogued counters still get a row
            var item = info?.ItemName ?? Lang.T($"unknown ({key})", $"desconocido ({key})");
            var sources = info is not null ? Catalog.SourcesText(info) : "";
            // A row is kept only if the filter appears, ignoring case, in the item name or the
            // sources text.
            if (filter.Length > 0 && item.IndexOf(filter, System.StringComparison.OrdinalIgnoreCase) < 0 && sources.IndexOf(filter, System.StringComparison.OrdinalIgnoreCase) < 0) continue;
            tallies.TryGetValue(key, out var tally);
            var hasCounter = CharacterDrop.s_pseudoCounter.TryGetValue(key, out var counter);
            // A missing counter reads as 0 and still yields 1, but such rows show the first-kill
            // range instead.
            var ceiling = Mathf.Max(1, counter); // never fewer than one kill
            // This is the range shown before a counter exists: a 25% drop gives 1 / 0.25 * 2 = 8,
            // shown as 1-8.
            var firstKill = info is not null ? (int)(1f / info.Chance * 2) : 0;
            rows.Add(new Row
            {
                Item = item, Sources = sources,
                Chance = info is not null ? $"{info.Chance * 100f:0.#}%" : "?",
                Next = hasCounter ? ceiling == 1 ? Lang.T("next kill", "próxima muerte") : Lang.T($"in {ceiling} kills", $"en {ceiling} muertes")
                    : firstKill > 0 ? $"1-{firstKill}" : "?",
                Since = tally?.KillsSinceDrop.ToString() ?? "-",
                Drops = tally?.Drops.ToString() ?? "-",
                Sort = hasCounter ? ceiling : int.MaxValue,
            });
        }
        // Rows with a live counter sort by kills remaining, and rows not yet started go last at
        // int.MaxValue. Ties are then ordered by item name.
        return rows.OrderBy(r => r.Sort).ThenBy(r => r.Item).ToList();
    }

    private sealed class Row
    {
        public string Item = null!, Sources = null!, Chance = null!, Next = null!, Since = null!, Drops = null!;
        public int Sort;
    }

    private static void Draw(int id)
    {
        GUILayout.BeginHorizontal();
        GUILayout.Label(Lang.T("Filter", "Filtro"), GUILayout.Width(45));
        _filter = GUILayout.TextField(_filter, GUILayout.Width(220));
        _startedOnly = GUILayout.Toggle(_startedOnly, Lang.T(" Only started counters", " Solo contadores iniciados"));
        GUILayout.FlexibleSpace();
        if (GUILayout.Button(Lang.T("Close", "Cerrar"), GUILayout.Width(70))) Close();
        GUILayout.EndHorizontal();
        if (Tracker.PseudoDisabled)
            GUILayout.Label(Lang.T("This world has NoPseudoDrops: every drop rolls plainly, these counters are not used.", "Este mundo tiene NoPseudoDrops: cada drop sale al azar, estos contadores no se usan."), _hint);
        GUILayout.BeginHorizontal();
        // The header also goes through Cells, so its fixed widths line up with the rows.
        Cells(_head, _head, Lang.T("Item", "Objeto"), Lang.T("Dropped by", "Lo suelta"), Lang.T("Chance", "Prob."),
            Lang.T("Drops", "Drop"), Lang.T("Kills since", "Muertes desde"), Lang.T("Drops seen", "Drops vistos"));
        GUILayout.EndHorizontal();
        _scroll = GUILayout.BeginScrollView(_scroll);
        // Rows is rebuilt on every GUI event, so filter and toggle changes show at once.
        var rows = Rows();
        if (rows.Count is 0)
            GUILayout.Label(Lang.T("No counters yet. Kill a creature with a rare drop (30% or less) and it shows up here.", "Aún no hay contadores. Mata a una criatura con un drop raro (30% o menos) y aparece aquí."), _hint);
        for (var i = 0; i < rows.Count; i++)
        {
            var row = rows[i];
            // Odd rows get the faint stripe background.
            if (i % 2 is 1) GUILayout.BeginHorizontal(_stripe); else GUILayout.BeginHorizontal();
            // The Next cell turns green when the drop falls on the very next kill.
            Cells(_row, row.Sort is 1 ? _soon : _row, row.Item, row.Sources, row.Chance, row.Next, row.Since, row.Drops);
            GUILayout.EndHorizontal();
        }
        GUILayout.EndScrollView();
        GUILayout.Label(Lang.T("Drops: the kill on which the item drops, counted only on kills your game handles. 1-N: not started, decided at random on the first kill. Kills since / drops seen count from install. " + $"{Plugin.ToggleKey.Value} or Esc closes.", "Drop: la muerte en la que cae el objeto, solo cuenta las muertes que maneja tu juego. 1-N: sin iniciar, se decide al azar en la primera muerte. Muertes desde / drops vistos cuentan desde la instalación. " + $"{Plugin.ToggleKey.Value} o Esc cierra."), _hint);
    }

    private static void Cells(GUIStyle style, GUIStyle nextStyle, string item, string sources, string chance, string next, string since, string drops)
    {
        GUILayout.Label(item, style, GUILayout.Width(240));
        GUILayout.Label(sources, style, GUILayout.Width(230));
        GUILayout.Label(chance, style, GUILayout.Width(70));
        GUILayout.Label(next, nextStyle, GUILayout.Width(110));
        GUILayout.Label(since, style, GUILayout.Width(100));
        GUILayout.Label(drops, style, GUILayout.Width(100));
    }

    // Kept for the whole session: the styles reuse these textures every frame.
    private static Texture2D Solid(Color color)
    {
        // HideAndDontSave keeps the texture out of the scene, so scene changes and unused-asset
        // unloads do not destroy it.
        var texture = new Texture2D(1, 1) { hideFlags = HideFlags.HideAndDontSave };
        texture.SetPixel(0, 0, color);
        texture.Apply();
        return texture;
    }

    // While the window is open, and on the frame it closed, the game sees a text input as visible,
    // so typed keys stay with the window.
    [HarmonyPatch(typeof(TextInput), nameof(TextInput.IsVisible))]
    private static class BlockInput
    {
        private static void Postfix(ref bool __result)
        {
            // This only ever forces true. When not blocking, the game's own answer passes through.
            if (Blocking) __result = true;
        }
    }
}
