// Plays the engine's part for the Battle scene: boots the stand-in engine, builds the scene
// through BattleScene, and carries out the typed commands (wait, click, key, stick, drag, show).
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Host
{
    /// <summary>Starts the game: the device language, the saved-data file, then the Battle scene.</summary>
    public static void Boot(SystemLanguage language, string prefsPath)
    {
        EngineLoop.Reset();
        Application.systemLanguage = language;
        PlayerPrefs.path = prefsPath;
        SceneManager.RegisterScene(Util.SCENE_BATTLE, BattleScene.Build);
        SceneManager.LoadScene(Util.SCENE_BATTLE);
        EngineLoop.Step();
    }

    public static void Wait(float seconds) => EngineLoop.Run(seconds);

    /// <summary>Clicks the active button of that name; false when there is none.</summary>
    public static bool Click(string name)
    {
        foreach (var button in Find<Button>())
        {
            if (button.name == name)
            {
                button.onClick.Invoke();
                EngineLoop.Step();
                return true;
            }
        }
        return false;
    }

    public static void Key(KeyCode key, float seconds)
    {
        Input.SetKey(key, true);
        EngineLoop.Run(seconds);
        Input.SetKey(key, false);
        EngineLoop.Step();
    }

    /// <summary>Holds the joystick at x (-1 to 1) through pointer events, then lets go.</summary>
    public static void Stick(float x, float seconds)
    {
        var sticks = Find<Joystick>();
        if (sticks.Count == 0) { return; }
        var cam = EventSystem.current._camera;
        var t = (RectTransform)sticks[0].transform;
        Vector2 centre = cam.WorldToScreenPoint(t.position);
        Vector2 edge = cam.WorldToScreenPoint(t.position + new Vector3(t.sizeDelta.x * t.lossyScale.x / 2f, 0f));
        EventSystem.current.PointerDown(centre);
        EventSystem.current.Drag(centre + new Vector2((edge.x - centre.x) * x, 0f));
        EngineLoop.Run(seconds);
        EventSystem.current.PointerUp(centre);
        EngineLoop.Step();
    }

    /// <summary>Presses on the gem slot FROM, drags to the slot TO and lets go.</summary>
    public static bool Drag(string from, string to)
    {
        CellSlot a = null, b = null;
        foreach (var slot in Find<CellSlot>())
        {
            if (slot.name == from) { a = slot; }
            if (slot.name == to) { b = slot; }
        }
        if (a == null || b == null) { return false; }
        var cam = EventSystem.current._camera;
        Vector2 pa = cam.WorldToScreenPoint(a.transform.position), pb = cam.WorldToScreenPoint(b.transform.position);
        EventSystem.current.PointerDown(pa);
        EventSystem.current.Drag((pa + pb) / 2f);
        EventSystem.current.Drag(pb);
        EventSystem.current.PointerUp(pb);
        EngineLoop.Step();
        return true;
    }

    /// <summary>What the screen shows, a line each.</summary>
    public static List<string> Show()
    {
        var lines = new List<string>();
        foreach (var text in Find<Text>().FindAll(Visible)) { lines.Add("text " + text.name + ": " + text.text.Replace("\n", "\\n")); }
        foreach (var button in Find<Button>().FindAll(Visible)) { lines.Add("button " + button.name); }
        foreach (var slider in Find<Slider>().FindAll(Visible)) { lines.Add("slider " + slider.name + ": " + F(slider.value)); }
        foreach (var image in Find<Image>().FindAll(Visible))
        {
            if (image.name.StartsWith("_img")) { lines.Add("fill " + image.name + ": " + F(image.fillAmount)); }
        }
        lines.Add("camera size: " + F(Camera.main.orthographicSize));
        foreach (var unit in Find<UnitEntity>())
        {
            var p = unit.GetPosition();
            var track = unit._spine.state.GetCurrent(0);
            lines.Add("unit " + unit.name + " x=" + F(p.x) + " y=" + F(p.y) + " hp=" + unit.GetHp() + "/" + unit.GetMaxHp()
                + " anim=" + (track == null ? "-" : track.Animation.Name));
        }
        foreach (var slot in Find<CellSlot>())
        {
            var item = slot._uiItem._itemData;
            if (item != null && !item.IsNull())
            {
                lines.Add("gem " + slot.name + ": colour " + item._color + " grade " + item._rate + (item._noti ? " new" : ""));
            }
        }
        return lines;
    }

    /// <summary>Not faded out: no CanvasGroup above it at alpha 0.</summary>
    static bool Visible(Component c)
    {
        for (var t = c.transform; t != null; t = t.parent)
        {
            var group = t.GetComponent<CanvasGroup>();
            if (group != null && group.alpha <= 0f) { return false; }
        }
        return true;
    }

    static string F(float f) => f.ToString("0.00", CultureInfo.InvariantCulture);

    /// <summary>The active components of that type, in the order their objects were made.</summary>
    public static List<T> Find<T>() where T : Behaviour
    {
        var list = new List<T>();
        foreach (var c in Object.FindObjectsOfType<T>())
        {
            if (c.isActiveAndEnabled) { list.Add(c); }
        }
        return list;
    }

    /// <summary>Carries out one typed command; false when the line is not a command.</summary>
    public static bool Execute(string line, TextWriter output)
    {
        var parts = line.Trim().Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0) { return true; }
        switch (parts[0])
        {
            case "wait" when parts.Length == 2:
                Wait(Number(parts[1]));
                return true;
            case "click" when parts.Length == 2:
                if (!Click(parts[1])) { output.WriteLine("no active button " + parts[1]); }
                return true;
            case "key" when parts.Length == 3 && System.Enum.TryParse(parts[1].ToUpperInvariant(), out KeyCode key):
                Key(key, Number(parts[2]));
                return true;
            case "stick" when parts.Length == 3:
                Stick(Number(parts[1]), Number(parts[2]));
                return true;
            case "drag" when parts.Length == 3:
                if (!Drag(parts[1], parts[2])) { output.WriteLine("no gem slot " + parts[1] + " or " + parts[2]); }
                return true;
            case "show" when parts.Length == 1:
                foreach (var l in Show()) { output.WriteLine(l); }
                return true;
        }
        output.WriteLine("unknown command: " + line.Trim());
        return false;
    }

    static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);
}
