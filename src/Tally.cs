/*
 * Counts, per saved character, the kills since each rare drop last fell and how often it fell. A
 * Harmony prefix on GenerateDropList records each catalogued drop's pseudo counter before the game
 * rolls. The postfix compares that record with the result to decide hit or miss, then writes all
 * tallies into the player's custom data. EnsureLoaded must run before any read or write, because
 * it swaps the in-memory table whenever the local player object changes.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using HarmonyLib;
using UnityEngine;

namespace DropCounter;

internal sealed class Tally
{
    /// <summary>
    /// Reset to 0 on the kill that drops the item; otherwise raised by one for each counted kill.
    /// </summary>
    public int KillsSinceDrop;
    public int Drops;
}

internal static class Tracker
{
    private const string DataKey = "zenmeria.DropCounter.tally";

    private static readonly AccessTools.FieldRef<CharacterDrop, Character> CharacterOf =
        AccessTools.FieldRefAccess<CharacterDrop, Character>("m_character");

    private static Dictionary<int, Tally> _tally = [];
    private static Player? _loadedFor;

    // Worlds with NoPseudoDrops roll every drop plainly; there is no ZoneSystem outside a world.
    internal static bool PseudoDisabled => ZoneSystem.instance != null && ZoneSystem.instance.GetGlobalKey(GlobalKeys.NoPseudoDrops);

    internal static IReadOnlyDictionary<int, Tally> Tallies
    {
        get
        {
            EnsureLoaded();
            return _tally;
        }
    }

    private static void EnsureLoaded()
    {
        var local = Player.m_localPlayer;
        // The player object is compared, not a name, so a new table loads after every character
        // load, and logging out leaves an empty one.
        if (local == _loadedFor) return; // same character, tallies already in memory
        _loadedFor = local;
        _tally = [];
        if (local == null || !local.m_customData.TryGetValue(DataKey, out var raw)) return;
        // Entries are stored as key,since,drops and joined by semicolons. Any entry that does not
        // split into three integers is skipped rather than failing the whole load.
        foreach (var entry in raw.Split(';'))
        {
            var bits = entry.Split(',');
            if (bits.Length is 3 && int.TryParse(bits[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out var key)
                && int.TryParse(bits[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out var since)
                && int.TryParse(bits[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out var drops))
                _tally[key] = new Tally { KillsSinceDrop = since, Drops = drops };
        }
    }

    private static void Save()
    {
        // With no local player there is nowhere to store the data, so changes stay in memory only.
        if (_loadedFor == null) return;
        var builder = new StringBuilder();
        foreach (var pair in _tally)
        {
            if (builder.Length > 0) builder.Append(';');
            // Invariant culture keeps the numbers parseable by EnsureLoaded whatever the system
            // locale.
            builder.Append(pair.Key.ToString(CultureInfo.InvariantCulture)).Append(',')
                .Append(pair.Value.KillsSinceDrop.ToString(CultureInfo.InvariantCulture)).Append(',')
                .Append(pair.Value.Drops.ToString(CultureInfo.InvariantCulture));
        }
        _loadedFor.m_customData[DataKey] = builder.ToString();
    }

    private static int LevelOf(CharacterDrop drop)
    {
        var creature = CharacterOf(drop);
        // A drop component with no character is treated as level 1.
        return creature != null ? creature.GetLevel() : 1;
    }

    [HarmonyPatch(typeof(CharacterDrop), nameof(CharacterDrop.GenerateDropList))]
    private static class OnRoll
    {
        private static void Prefix(CharacterDrop __instance,
            out List<(int Key, GameObject Prefab, int Before)>? __state)
        {
            __state = null;
            // A null state tells the postfix to count nothing for this kill.
            if (Player.m_localPlayer == null || PseudoDisabled) return;
            // Not counted while the console's pseudo test is on.
            if (Terminal.m_showTests && Terminal.m_testList.ContainsKey("pseudo")) return;
            var level = LevelOf(__instance);
            __state = [];
            foreach (var drop in __instance.m_drops)
            {
                if (!Catalog.TryKey(drop, level, out var key, out _)) continue;
                // int.MinValue marks a drop that had no counter before this roll.
                __state.Add((key, drop.m_prefab,
                    CharacterDrop.s_pseudoCounter.TryGetValue(key, out var before) ? before : int.MinValue));
            }
        }

        private static void Postfix(List<(int Key, GameObject Prefab, int Before)>? __state,
            List<KeyValuePair<GameObject, int>> __result)
        {
            if (__state is null || __state.Count is 0) return;
            EnsureLoaded();
            foreach (var (key, prefab, before) in __state)
            {
                // No prior counter: it was the drop if the result holds the prefab at all.
                // Otherwise the drop falls on the kill where the counter stood at 1.
                var got = before is int.MinValue ? __result.Any(kv => kv.Key == prefab) : before <= 1;
                if (!_tally.TryGetValue(key, out var tally)) _tally[key] = tally = new Tally();
                if (got)
                {
                    tally.Drops++;
                    tally.KillsSinceDrop = 0;
                }
                else tally.KillsSinceDrop++;
            }
            // The whole table is written back after every counted kill.
            Save();
        }
    }
}
