/*
 * Stand-in for TextMeshPro: a text component holds the string it shows.
 */
namespace TMPro;

public class TMP_Text
{
    public string text = "";
}
