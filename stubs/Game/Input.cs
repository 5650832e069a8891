// Stand-in for the game's input and its screens: named buttons that a host presses and releases,
// with the press and release edges lasting one frame as Unity gives them, and the checks of the
// screens that take the input, all closed unless a host opens one.
using System.Collections.Generic;

public static class ZInput
{
    public static bool s_gamepadActive;
    private static readonly HashSet<string> Held = new HashSet<string>();
    private static readonly HashSet<string> Pressed = new HashSet<string>();
    private static readonly HashSet<string> Released = new HashSet<string>();

    public static void Press(string name)
    {
        Held.Add(name);
        Pressed.Add(name);
    }

    public static void Release(string name)
    {
        Held.Remove(name);
        Released.Add(name);
    }

    public static void EndFrame()
    {
        Pressed.Clear();
        Released.Clear();
    }

    public static bool GetButtonDown(string name)
    {
        return Pressed.Contains(name);
    }

    public static bool GetButtonUp(string name)
    {
        return Released.Contains(name);
    }

    public static bool GetButton(string name)
    {
        return Held.Contains(name);
    }

    public static bool IsGamepadActive()
    {
        return s_gamepadActive;
    }
}

public static class InventoryGui
{
    public static bool s_visible;

    public static bool IsVisible()
    {
        return s_visible;
    }
}

public static class Menu
{
    public static bool s_visible;

    public static bool IsVisible()
    {
        return s_visible;
    }
}

public static class Console
{
    public static bool s_visible;

    public static bool IsVisible()
    {
        return s_visible;
    }
}

public static class TextInput
{
    public static bool s_visible;

    public static bool IsVisible()
    {
        return s_visible;
    }
}

public static class StoreGui
{
    public static bool s_visible;

    public static bool IsVisible()
    {
        return s_visible;
    }
}

public static class Minimap
{
    public static bool s_open;

    public static bool IsOpen()
    {
        return s_open;
    }
}

public static class Hud
{
    public static bool s_radial;

    public static bool InRadial()
    {
        return s_radial;
    }
}
