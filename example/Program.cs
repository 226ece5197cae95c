/*
 * The start: plays the host's part for the mod. It loads the plugin as the mod loader does, then
 * reads commands from standard input, one a line, that run the engine's frames and make the game's
 * events happen. The stand-ins print what is drawn and said. `quit`, or the end of the input,
 * unloads the mod.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using DropCounter;
using HarmonyLib;
using UnityEngine;

var host = new Host();
string? line;
while ((line = System.Console.ReadLine()) != null && host.Run(line)) { }
host.Quit();

public sealed class Host
{
    private static readonly MethodInfo OnZDODestroyed = AccessTools.Method(typeof(ZNetScene), "OnZDODestroyed");

    private readonly ZNetScene _scene = new();
    private readonly GameObject _loader = new("BepInEx_Manager"), _hud = new("EnemyHud");
    // Custom data per character name, kept for the run as the game keeps it per save.
    private readonly Dictionary<string, Dictionary<string, string>> _saves = [];
    // Live creatures, oldest first.
    private readonly List<Character> _live = [];

    public Host()
    {
        ZNetScene.instance = _scene;
        ZNet.instance = new();
        ZoneSystem.instance = new();
        Localization.instance = new();
        MessageHud.instance = new();
        Chat.instance = new();
        Player.m_localPlayer = null;
        InventoryGui.m_visible = false;
        _hud.AddComponent<EnemyHud>();
        _loader.AddComponent<Plugin>();
    }

    // Runs one command; false once the host should quit.
    public bool Run(string line)
    {
        var args = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (args.Length is 0 || args[0].StartsWith('#')) return true;
        System.Console.WriteLine("> " + line.Trim());
        var rest = line.Trim().Substring(args[0].Length).Trim();
        switch (args[0])
        {
            case "prefab": AddDrop(args[1], args[2], float.Parse(args[3], CultureInfo.InvariantCulture), args.Length > 4 && args[4] == "flat"); break;
            case "player": ZNet.instance.m_players.Add(new() { m_name = args[2], m_characterID = new() { UserID = long.Parse(args[1]) } }); break;
            case "server": ZNet.instance.m_serverPeer = new() { m_uid = long.Parse(args[1]) }; break;
            case "login": Login(args[1]); break;
            case "logout": Player.m_localPlayer = null; break;
            case "spawn": Spawn(args[1], args.Length > 2 ? int.Parse(args[2]) : 1, args.Length > 3 ? long.Parse(args[3]) : 1); break;
            case "kill": Kill(args[1]); break;
            case "frame": Frame(); break;
            case "key": ZInput.m_keyDown = Enum.Parse<KeyCode>(args[1]); Frame(); break;
            case "click": GUI.Click = rest; Frame(); break;
            case "type": GUI.Typed = rest; Frame(); break;
            case "inventory": InventoryGui.m_visible = !InventoryGui.m_visible; break;
            case "chat": Chat.instance.m_hasFocus = !Chat.instance.m_hasFocus; break;
            case "lang": Localization.instance.m_language = args[1]; break;
            case "nopseudo" when args[1] == "on": ZoneSystem.instance.m_globalKeys.Add(GlobalKeys.NoPseudoDrops); break;
            case "nopseudo": ZoneSystem.instance.m_globalKeys.Remove(GlobalKeys.NoPseudoDrops); break;
            case "quit": return false;
            default: System.Console.WriteLine("unknown command: " + args[0]); break;
        }
        return true;
    }

    public void Quit()
    {
        UnityEngine.Object.Destroy(_loader);
        System.Console.WriteLine("DropCounter unloaded.");
    }

    // One engine frame: the plugin's Update, the health bars' update, then the GUI pass.
    private void Frame()
    {
        Time.frameCount++;
        _loader.SendMessage("Update");
        _hud.SendMessage("Update");
        _loader.SendMessage("OnGUI");
        ZInput.m_keyDown = KeyCode.None;
        GUI.Click = GUI.Typed = null;
    }

    private GameObject Prefab(string name)
    {
        var prefab = _scene.m_prefabs.FirstOrDefault(p => p.name == name);
        if (prefab == null) _scene.m_prefabs.Add(prefab = new GameObject(name));
        return prefab;
    }

    private void AddDrop(string creature, string item, float chance, bool flat)
    {
        var prefab = Prefab(creature);
        if (!prefab.TryGetComponent<CharacterDrop>(out var drops))
        {
            prefab.AddComponent<Character>().m_name = creature;
            drops = prefab.AddComponent<CharacterDrop>();
        }
        var itemPrefab = Prefab(item);
        if (!itemPrefab.TryGetComponent<ItemDrop>(out _)) itemPrefab.AddComponent<ItemDrop>().m_itemData.m_shared.m_name = item;
        drops.m_drops.Add(new() { m_prefab = itemPrefab, m_chance = chance, m_levelMultiplier = !flat });
    }

    private void Login(string name)
    {
        var player = new GameObject(name).AddComponent<Player>();
        if (!_saves.TryGetValue(name, out var data)) _saves[name] = data = [];
        player.m_customData = data;
        Player.m_localPlayer = player;
    }

    private void Spawn(string creature, int level, long owner)
    {
        var instance = new GameObject(creature + "(Clone)");
        var character = instance.AddComponent<Character>();
        character.m_name = creature;
        character.m_level = level;
        instance.AddComponent<CharacterDrop>().m_drops = Prefab(creature).GetComponent<CharacterDrop>().m_drops;
        var view = instance.AddComponent<ZNetView>();
        view.m_zdo = new ZDO { m_owner = owner };
        _scene.m_instances[view.m_zdo] = view;
        _live.Add(character);
    }

    // The oldest live instance dies. Only the game that owns it rolls its drops; every game then
    // sees its object destroyed.
    private void Kill(string creature)
    {
        var victim = _live.FirstOrDefault(c => c.m_name == creature);
        if (victim == null)
        {
            System.Console.WriteLine("no live " + creature);
            return;
        }
        _live.Remove(victim);
        victim.m_health = 0f;
        var zdo = victim.GetComponent<ZNetView>().GetZDO();
        if (zdo.GetOwner() == ZDOMan.GetSessionID())
        {
            var drops = victim.GetComponent<CharacterDrop>().GenerateDropList();
            System.Console.WriteLine($"{creature} dropped: {(drops.Count is 0 ? "nothing" : string.Join(", ", drops.Select(d => d.Key.name)))}");
        }
        OnZDODestroyed.Invoke(_scene, [zdo]);
    }
}
