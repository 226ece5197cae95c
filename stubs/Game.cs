/*
 * Stand-in for the game's own classes that the mod reads or patches: creatures and their drops,
 * the player, the networked scene with its owners and peers, the enemy health bars, the message
 * HUD, localization, input and the world's global keys. The host (example/) fills the public
 * fields that the game would fill itself. CharacterDrop rolls drops with the pseudo-random
 * counters that the mod tracks; the patched methods are kept from inlining so that the patches
 * take hold.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

public static class StringExtensionMethods
{
    // The same on every run and every machine, unlike string.GetHashCode.
    public static int GetStableHashCode(this string text)
    {
        var hash = 5381;
        foreach (var c in text) hash = hash * 33 ^ c;
        return hash;
    }
}

public static class Utils
{
    // Instances are named after their prefab, followed by "(Clone)".
    public static string GetPrefabName(GameObject obj)
    {
        var cut = obj.name.IndexOf('(');
        return cut < 0 ? obj.name : obj.name.Substring(0, cut);
    }
}

public class Character : MonoBehaviour
{
    public string m_name = "";
    public int m_level = 1;
    public float m_health = 1f;

    public bool IsPlayer() => this is Player;
    public int GetLevel() => m_level;
    public string GetHoverName() => m_name;
    public float GetHealth() => m_health;
}

public class Player : Character
{
    public static Player m_localPlayer;
    public Dictionary<string, string> m_customData = [];
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new();

    public class ItemData
    {
        public SharedData m_shared = new();

        public class SharedData
        {
            public string m_name = "";
        }
    }
}

public class CharacterDrop : MonoBehaviour
{
    public class Drop
    {
        public GameObject m_prefab;
        public float m_chance = 1f;
        public bool m_levelMultiplier = true;
    }

    private const float PseudoMaxChance = 0.3f;
    private static readonly System.Random Dice = new();

    // Kills left until each rare drop falls, keyed by the drop's prefab hash plus its chance x 1000.
    public static Dictionary<int, int> s_pseudoCounter = [];

    public List<Drop> m_drops = [];
    private Character m_character;

    private void Awake() => m_character = GetComponent<Character>();

    // Rare drops fall on the kill where their counter stands at 1, and a new counter is drawn;
    // a drop with no counter yet draws one first. Common drops, and all drops in a NoPseudoDrops
    // world, roll plainly.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public List<KeyValuePair<GameObject, int>> GenerateDropList()
    {
        var result = new List<KeyValuePair<GameObject, int>>();
        var level = m_character != null ? m_character.GetLevel() : 1;
        foreach (var drop in m_drops)
        {
            var chance = drop.m_levelMultiplier ? drop.m_chance * Mathf.Pow(2f, level - 1) : drop.m_chance;
            bool falls;
            if (chance > PseudoMaxChance || ZoneSystem.instance != null && ZoneSystem.instance.GetGlobalKey(GlobalKeys.NoPseudoDrops))
                falls = Dice.NextDouble() < chance;
            else
            {
                var key = drop.m_prefab.name.GetStableHashCode() + (int)(chance * 1000f);
                var draw = (int)(2f / chance);
                if (!s_pseudoCounter.TryGetValue(key, out var counter)) counter = Dice.Next(1, draw + 1);
                falls = counter <= 1;
                s_pseudoCounter[key] = falls ? Dice.Next(1, draw + 1) : counter - 1;
            }
            if (falls) result.Add(new(drop.m_prefab, 1));
        }
        return result;
    }
}

public class ZDO
{
    public long m_owner;
    public long GetOwner() => m_owner;
}

public static class ZDOMan
{
    // This game's session, the owner ID of the objects it runs.
    public static long GetSessionID() => 1;
}

public class ZNetView : MonoBehaviour
{
    public ZDO m_zdo;
    public bool IsValid() => m_zdo != null;
    public ZDO GetZDO() => m_zdo;
}

public class ZNetScene
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = [];
    public Dictionary<ZDO, ZNetView> m_instances = [];

    public ZNetView FindInstance(ZDO zdo) => m_instances.TryGetValue(zdo, out var view) ? view : null;

    // Every game reaches this when a networked object is destroyed, whoever owned it.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnZDODestroyed(ZDO zdo) => m_instances.Remove(zdo);
}

public struct ZDOID
{
    public long UserID;
    public bool IsNone() => UserID == 0;
}

public class ZNetPeer
{
    public long m_uid;
}

public class ZNet
{
    public struct PlayerInfo
    {
        public string m_name;
        public ZDOID m_characterID;
    }

    public static ZNet instance;
    public List<PlayerInfo> m_players = [];
    public ZNetPeer m_serverPeer;

    public List<PlayerInfo> GetPlayerList() => m_players;
    public ZNetPeer GetServerPeer() => m_serverPeer;
}

public class EnemyHud : MonoBehaviour
{
    private sealed class HudData
    {
        public Character m_character;
        public TMP_Text m_name = new();
    }

    private readonly Dictionary<Character, HudData> m_huds = [];

    // The bars follow the live creatures, then are drawn.
    private void Update()
    {
        UpdateHuds();
        foreach (var hud in m_huds.Values) System.Console.WriteLine("[bar] " + hud.m_name.text);
    }

    // A new bar is named with the creature's hover name; bars of dead or removed creatures go.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateHuds()
    {
        var live = ZNetScene.instance?.m_instances.Values.Select(v => v.GetComponent<Character>())
            .Where(c => c != null && !c.IsPlayer() && c.GetHealth() > 0f).ToList() ?? [];
        foreach (var gone in m_huds.Keys.Except(live).ToList()) m_huds.Remove(gone);
        foreach (var character in live)
            if (!m_huds.ContainsKey(character))
                m_huds[character] = new HudData { m_character = character, m_name = { text = Localization.instance.Localize(character.GetHoverName()) } };
    }
}

public class Localization
{
    public static Localization instance;
    public string m_language = "English";

    public string GetSelectedLanguage() => m_language;
    // The game's translation tables are not here: texts show as they are given.
    public string Localize(string text) => text;
}

public class MessageHud
{
    public enum MessageType { Center }

    public static MessageHud instance;

    public void ShowMessage(MessageType type, string text, int amount, Sprite icon, bool quiet, bool priority) =>
        System.Console.WriteLine($"[{type}] {text}");
}

public static class ZInput
{
    // The key that the host holds down for the current frame.
    public static KeyCode m_keyDown;
    public static bool GetKeyDown(KeyCode key) => key != KeyCode.None && key == m_keyDown;
}

public class Console
{
    public static bool m_visible;
    public static bool IsVisible() => m_visible;
}

public class Chat
{
    public static Chat instance;
    public bool m_hasFocus;
    public bool HasFocus() => m_hasFocus;
}

public class InventoryGui
{
    public static bool m_visible;
    public static bool IsVisible() => m_visible;
}

public class TextInput
{
    // No sign or name dialog is open here.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool IsVisible() => false;
}

public class Terminal
{
    // The console's test switches, such as "pseudo", while tests are shown.
    public static bool m_showTests;
    public static Dictionary<string, string> m_testList = [];
}

public enum GlobalKeys { NoPseudoDrops }

public class ZoneSystem
{
    public static ZoneSystem instance;
    public HashSet<GlobalKeys> m_globalKeys = [];
    public bool GetGlobalKey(GlobalKeys key) => m_globalKeys.Contains(key);
}
