/*
 * Picks between an English and a Spanish string for every text shown.
 */
namespace DropCounter;

// Spanish when the game runs in Spanish, English otherwise.
internal static class Lang
{
    internal static string T(string en, string es) =>
        Localization.instance?.GetSelectedLanguage() == "Spanish" ? es : en;
}
