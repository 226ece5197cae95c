/*
 * Stand-in for the Unity engine: game objects hold components, AddComponent runs Awake, Destroy
 * runs OnDestroy and SendMessage calls a method by name, as the frame loop does. IMGUI is the
 * renderer: it prints what is drawn as text, a line per horizontal group, and answers the click
 * and the typed text that the host hands it in GUI.Click and GUI.Typed for the next frame.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public enum KeyCode { None, Escape, F9, F10 }
public enum HideFlags { None, HideAndDontSave }
public enum FontStyle { Normal, Bold }

public class Object
{
    public string name = "";
    public HideFlags hideFlags;

    // A destroyed game object runs OnDestroy on each of its components.
    public static void Destroy(Object obj) => (obj as GameObject)?.SendMessage("OnDestroy");
}

public class Component : Object
{
    public GameObject gameObject;
    public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
    public bool TryGetComponent<T>(out T component) where T : Component => gameObject.TryGetComponent(out component);
}

public class MonoBehaviour : Component { }

public class GameObject : Object
{
    private readonly List<Component> _components = [];

    public GameObject(string name) => this.name = name;

    public T AddComponent<T>() where T : Component, new()
    {
        var component = new T { gameObject = this, name = name };
        _components.Add(component);
        Call(component, "Awake");
        return component;
    }

    public T GetComponent<T>() where T : Component => _components.OfType<T>().FirstOrDefault();

    public bool TryGetComponent<T>(out T component) where T : Component => (component = GetComponent<T>()) != null;

    /// <summary>
    /// Components without the method are skipped silently, while Unity's default SendMessage logs
    /// an error when no component receives it.
    /// </summary>
    public void SendMessage(string methodName)
    {
        foreach (var component in _components.ToList()) Call(component, methodName);
    }

    private static void Call(Component component, string methodName) =>
        component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, [], null)?.Invoke(component, null);
}

public class Sprite : Object { }

public class Texture2D : Object
{
    public Texture2D(int width, int height) { }
    /// <summary>
    /// These do nothing: no pixels are stored, unlike Unity.
    /// </summary>
    public void SetPixel(int x, int y, Color color) { }
    public void Apply() { }
}

public static class Mathf
{
    public static int Max(int a, int b) => System.Math.Max(a, b);
    public static float Max(float a, float b) => System.Math.Max(a, b);
    public static float Min(float a, float b) => System.Math.Min(a, b);
    public static float Pow(float f, float p) => (float)System.Math.Pow(f, p);
}

public static class Screen
{
    /// <summary>
    /// Fixed values, where Unity reports the current screen size.
    /// </summary>
    public static int width = 1920, height = 1080;
}

public static class Time
{
    // The host counts the frames it runs.
    public static int frameCount;
}

public struct Vector2 { public float x, y; }
public struct Vector3(float x, float y, float z) { public float x = x, y = y, z = z; }
public struct Color(float r, float g, float b, float a = 1f) { public float r = r, g = g, b = b, a = a; }
public struct Rect(float x, float y, float width, float height) { public float x = x, y = y, width = width, height = height; }
public class RectOffset { }

public struct Matrix4x4
{
    /// <summary>
    /// Ignores the vector and returns a default matrix, where Unity returns one that scales by it.
    /// </summary>
    public static Matrix4x4 Scale(Vector3 vector) => new();
}

public class GUIStyleState
{
    public Texture2D background;
    public Color textColor;
}

public class GUIStyle
{
    public int fontSize;
    public FontStyle fontStyle;
    public bool wordWrap;
    public GUIStyleState normal = new(), onNormal = new();
    public RectOffset margin = new(), padding = new();

    public GUIStyle() { }
    /// <summary>
    /// Copies only font size, style and word wrap, where Unity's copy constructor copies every
    /// property, the states and offsets included.
    /// </summary>
    public GUIStyle(GUIStyle other) => (fontSize, fontStyle, wordWrap) = (other.fontSize, other.fontStyle, other.wordWrap);
}

public class GUISkin
{
    public GUIStyle window = new(), label = new();
}

public sealed class GUILayoutOption { }

public class GUI
{
    public delegate void WindowFunction(int id);

    public static GUISkin skin = new();
    public static Matrix4x4 matrix;
    // What the host hands the next frame: the label of the control clicked and the text typed.
    public static string Click, Typed;

    /// <summary>
    /// The position is ignored, unlike Unity, which places the button there.
    /// </summary>
    public static bool Button(Rect position, string text) => GUILayout.Button(text);

    internal static bool Clicked(string text) => Click?.Trim() == text.Trim();
}

public static class GUILayout
{
    private static List<string> _group;

    private static void Draw(string text)
    {
        if (_group != null) _group.Add(text);
        else System.Console.WriteLine(text);
    }

    public static GUILayoutOption Width(float width) => new();
    public static void FlexibleSpace() { }
    public static void BeginHorizontal(params GUILayoutOption[] options) => _group = [];
    public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) => _group = [];

    public static void EndHorizontal()
    {
        var cells = _group;
        _group = null;
        Draw(string.Join(" | ", cells));
    }

    public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) => scrollPosition;
    public static void EndScrollView() { }
    public static void Label(string text, params GUILayoutOption[] options) => Draw(text);
    public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) => Draw(text);

    public static bool Button(string text, params GUILayoutOption[] options)
    {
        Draw($"({text})");
        return GUI.Clicked(text);
    }

    public static string TextField(string text, params GUILayoutOption[] options)
    {
        text = GUI.Typed ?? text;
        Draw($"[{text}]");
        return text;
    }

    public static bool Toggle(bool value, string text, params GUILayoutOption[] options)
    {
        if (GUI.Clicked(text)) value = !value;
        Draw($"[{(value ? "x" : " ")}] {text.Trim()}");
        return value;
    }

    // Draws the window's contents at once, under its title.
    public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, GUIStyle style, params GUILayoutOption[] options)
    {
        System.Console.WriteLine($"== {text} ==");
        func(id);
        return screenRect;
    }
}
