/*
 * Builds, once per game scene, a table of every creature drop whose chance after level scaling is
 * 30% or less, keyed by item prefab plus chance. Each entry holds the item's display name and the
 * creatures and star levels that roll it. TryKey is the one rule for which drops count and what
 * key they get. The tracker looks up the game's pseudo counters by these keys, and the health-bar
 * tag and the window use the same test, so every caller must derive keys through TryKey. ByKey
 * rebuilds lazily whenever the scene instance changes.
 */
using System.Collections.Generic;
using System.Linq;
using BepInEx.Logging;
using UnityEngine;

namespace DropCounter;

// One entry per drop counter: the key joins the item prefab and its chance after the level multiplier.
internal sealed class CounterInfo
{
    public int Key;
    public string ItemPrefab;
    public string ItemName;
    public float Chance; // already multiplied by the level of the first source
    public readonly SortedSet<string> Sources = [];
}

internal static class Catalog
{
    // Drops at or below this chance use the game's pseudo-random counter.
    internal const float PseudoMaxChance = 0.3f;
    private const int MaxLevel = 3;

    private static Dictionary<int, CounterInfo> _byKey = [];
    private static ZNetScene? _builtFor;

    internal static IReadOnlyDictionary<int, CounterInfo> ByKey
    {
        // A new ZNetScene means a new session: the catalog is built again.
        get
        {
            if (ZNetScene.instance != null && ZNetScene.instance != _builtFor)
                Build(ZNetScene.instance);
            return _byKey;
        }
    }

    // Doubles for each level above 1, never below x1.
    internal static int LevelMultiplier(int level) => Mathf.Max(1, (int)Mathf.Pow(2f, level - 1));

    // False for drops above the pseudo-random threshold: they never use a counter.
    internal static bool TryKey(CharacterDrop.Drop drop, int level, out int key, out float chance)
    {
        chance = drop.m_chance;
        // LevelMultiplier gives x1 at level 1, x2 at level 2 and x4 at level 3. Level 0 or below
        // casts a fraction to 0 and is lifted to 1.
        if (drop.m_levelMultiplier)
            chance *= LevelMultiplier(level);
        key = 0;
        if (drop.m_prefab == null || chance > PseudoMaxChance) return false;
        // Example: a 10% drop with a multiplier becomes 0.2 at level 2 and adds 200 to the hash of
        // the prefab name. At level 3 it is 0.4, so the threshold check above rejects it.
        key = drop.m_prefab.name.GetStableHashCode() + (int)(chance * 1000f);
        return true;
    }

    private static void Build(ZNetScene scene)
    {
        Dictionary<int, CounterInfo> byKey = [];
        foreach (var obj in scene.m_prefabs)
        {
            if (obj == null || !obj.TryGetComponent<CharacterDrop>(out var cd)) continue;
            var creature = obj.TryGetComponent<Character>(out var c) ? Localize(c.m_name) : obj.name;
            // Every level is tried because the multiplier can push a drop past the threshold at
            // higher stars.
            foreach (var drop in cd.m_drops)
                for (var level = 1; level <= MaxLevel; level++)
                {
                    if (!TryKey(drop, level, out var key, out var chance)) continue;
                    if (!byKey.TryGetValue(key, out var info))
                        byKey[key] = info = new CounterInfo { Key = key, ItemPrefab = drop.m_prefab.name, ItemName = ItemName(drop.m_prefab), Chance = chance };
                    // Higher levels are labelled with one star per level above 1, so level 3 gives
                    // the creature name plus two stars.
                    info.Sources.Add(level == 1 ? creature : creature + " " + new string('*', level - 1));
                    if (!drop.m_levelMultiplier) break; // without a level multiplier every level shares one key
                }
        }
        // The finished table replaces the old one in a single assignment. The scene is remembered
        // so that ByKey does not rebuild for it again.
        _byKey = byKey;
        _builtFor = scene;
        Plugin.Log.LogInfo($"Catalogued {byKey.Count} pseudo-random drop counters.");
    }

    private static string ItemName(GameObject prefab)
    {
        var drop = prefab.GetComponent<ItemDrop>();
        return drop != null ? Localize(drop.m_itemData.m_shared.m_name) : prefab.name;
    }

    private static string Localize(string token) =>
        Localization.instance is null ? token : Localization.instance.Localize(token);

    internal static string SourcesText(CounterInfo info)
    {
        // Sources is a sorted set, so the first four names are stable. Six sources show four names
        // and then +2.
        var shown = string.Join(", ", info.Sources.Take(4));
        return shown + (info.Sources.Count > 4 ? $" +{info.Sources.Count - 4}" : "");
    }
}
