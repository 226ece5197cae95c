/*
 * Answers two questions about creatures with a catalogued rare drop: which player's game owns the
 * networked object, and whether a death happened on another game. HasRareDrop filters through
 * Catalog.TryKey and caches the answer. OwnerName turns the object's owner ID into a label. Two
 * Harmony patches use them: one rewrites health-bar names each frame with the owner in brackets,
 * and the other shows a centre message when such a creature is destroyed while another game owns
 * it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using TMPro;
using UnityEngine;

namespace DropCounter;

// EnemyHud keeps its health bars in a private field, so they are read by reflection.
internal static class Ownership
{
    private static readonly FieldInfo? Huds = AccessTools.Field(typeof(EnemyHud), "m_huds");
    private static FieldInfo? _hudCharacter;
    private static FieldInfo? _hudName;

    // Cached per creature prefab and level: the HUD asks every frame.
    private static readonly Dictionary<(string, int), bool> RareCache = [];

    internal static bool HasRareDrop(Character? character)
    {
        if (character == null || character.IsPlayer() || !character.TryGetComponent<CharacterDrop>(out var drop)) return false;
        var level = character.GetLevel();
        var key = (Utils.GetPrefabName(character.gameObject), level);
        if (RareCache.TryGetValue(key, out var cached)) return cached;
        var any = false;
        // True if any drop passes TryKey at this level, that is, if it would use a pseudo counter.
        foreach (var d in drop.m_drops)
            any |= Catalog.TryKey(d, level, out _, out _);
        return RareCache[key] = any;
    }

    internal static string OwnerName(ZDO zdo)
    {
        var owner = zdo.GetOwner();
        // The local session is checked first, so a creature this game owns reads as "you" before
        // the player list is searched.
        if (owner == ZDOMan.GetSessionID()) return Lang.T("you", "tú");
        if (owner is 0) return Lang.T("nobody", "nadie");
        if (ZNet.instance != null)
        {
            foreach (var player in ZNet.instance.GetPlayerList())
                if (!player.m_characterID.IsNone() && player.m_characterID.UserID == owner) return player.m_name;
            var host = ZNet.instance.GetServerPeer();
            if (host != null && host.m_uid == owner) return Lang.T("server", "servidor");
        }
        return Lang.T("another player", "otro jugador");
    }

    // Runs every frame for every health bar: cost kept to a few field reads each.
    [HarmonyPatch(typeof(EnemyHud), "UpdateHuds")]
    private static class OwnerTag
    {
        private static void Postfix(EnemyHud __instance)
        {
            if (!Plugin.ShowOwnerTag.Value) return;
            if (Huds?.GetValue(__instance) is not IDictionary huds) return;
            foreach (var data in huds.Values)
            {
                // The HUD entry type is private, so its fields are resolved once from the first
                // entry and reused for every later one.
                _hudCharacter ??= AccessTools.Field(data.GetType(), "m_character");
                _hudName ??= AccessTools.Field(data.GetType(), "m_name");
                if (_hudCharacter.GetValue(data) is not Character character) continue;
                if (_hudName.GetValue(data) is not TMP_Text name || !HasRareDrop(character)) continue;
                var nview = character.GetComponent<ZNetView>();
                if (nview == null || !nview.IsValid()) continue;
                // The name is rebuilt from the hover name on every frame rather than appended to
                // the current text, so the bracketed tag never repeats.
                name.text = Localization.instance.Localize(character.GetHoverName()) + " [" + OwnerName(nview.GetZDO()) + "]";
            }
        }
    }

    // A creature with a rare drop dying on another player's game does not move the local counters.
    [HarmonyPatch(typeof(ZNetScene), "OnZDODestroyed")]
    private static class NotYourKill
    {
        private static void Prefix(ZNetScene __instance, ZDO zdo)
        {
            // Nothing is shown when the local game owns the object, since the tracker counts that
            // kill.
            if (!Plugin.ShowNotYoursMessage.Value || Player.m_localPlayer == null || zdo == null || zdo.GetOwner() == ZDOMan.GetSessionID()) return;
            var view = __instance.FindInstance(zdo);
            // As a prefix, this runs before the scene removes the instance, so the view can still
            // be found. A creature still above zero health is being removed without dying and gets
            // no message.
            if (view == null || !view.TryGetComponent<Character>(out var character) || !HasRareDrop(character) || character.GetHealth() > 0f) return;
            var msg = Lang.T(
                Localization.instance.Localize(character.GetHoverName()) + " is run by " + OwnerName(zdo) + ": your count did not move",
                Localization.instance.Localize(character.GetHoverName()) + " de " + OwnerName(zdo) + ": tu cuenta no avanzó");
            MessageHud.instance?.ShowMessage(MessageHud.MessageType.Center, msg, 0, null, false, true);
        }
    }
}
