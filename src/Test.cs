using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using BepInEx;

namespace PadAssist;

// The check commands: lines written into PadAssist.test, beside the config file, drive and describe the running mod with no
// controller needed. The file is looked at once a second; each line is answered in the log as "test: LINE: ANSWER".
internal static class Test
{
    static string _path;
    static float _lookAt;
    static int _errors;
    static readonly Queue<string> _menu = new(); // menu lines not yet handed on

    const string Commands = "state, set NAME on|off, menu up|down|left|right|b, click KEY, key NAME, terminal SECONDS";

    internal static void Init()
    {
        _path = Path.Combine(Paths.ConfigPath, Plugin.Name + ".test");
        // Lines left from an earlier start are not run in this one
        try { if (File.Exists(_path)) File.WriteAllText(_path, ""); }
        catch (Exception e) { if (_errors++ < 10) Plugin.L.LogError($"test: {_path} couldn't be emptied ({e.Message})"); }
    }

    // The menu takes one key a frame, so the menu lines are handed on to it one a frame, in order
    internal static void Update()
    {
        Look();
        if (_menu.Count > 0) MenuPad.TestKey(_menu.Dequeue());
    }

    // At most once a second of unscaled time: the lines found are taken and the file emptied, then each is run
    static void Look()
    {
        float now = UnityEngine.Time.unscaledTime;
        if (_path is null || now < _lookAt) return;
        _lookAt = now + 1f;

        string[] lines;
        try
        {
            if (!File.Exists(_path) || new FileInfo(_path).Length == 0) return;
            lines = File.ReadAllLines(_path);
            File.WriteAllText(_path, "");
        }
        catch (IOException) { return; } // written in this very moment: a second from now, at the next look

        foreach (string raw in lines)
        {
            string line = raw.Trim();
            if (line.Length == 0) continue;
            try { Run(line); }
            catch (Exception e) { if (_errors++ < 10) Plugin.L.LogError($"test: {line}: failed ({e.Message})"); }
        }
    }

    static void Run(string line)
    {
        string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string rest = line.Substring(w[0].Length).Trim(), last = w[^1].ToLowerInvariant();
        switch (w[0].ToLowerInvariant())
        {
            case "state":
                State(line);
                return;
            case "set" when w.Length > 2 && last is "on" or "off":
                string name = rest.Substring(0, rest.Length - last.Length).Trim();
                Say(line, Settings.TestSet(name, last == "on") ?? $"no setting named {name}");
                return;
            case "menu" when w.Length == 2 && last is "up" or "down" or "left" or "right" or "b":
                _menu.Enqueue(last);
                Say(line, $"{last} pressed on the menu {(_menu.Count == 1 ? "at the next frame" : $"{_menu.Count} frames from now")}");
                return;
            case "click" when rest.Length > 0:
                Say(line, ControllersPage.Click(rest));
                return;
            case "key" when w.Length == 2:
                if (Enum.TryParse(w[1], true, out Pad.Key key) && key != Pad.Key.None && !int.TryParse(w[1], out _))
                {
                    Pad.Injected = key;
                    Say(line, $"{key} handed to the terminal menu's next read");
                }
                else Say(line, $"no key {w[1]} (keys: {string.Join(", ", Enum.GetNames(typeof(Pad.Key)).Skip(1))})");
                return;
            case "terminal" when w.Length == 2 && float.TryParse(w[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds):
                TerminalPad.ShownUntil = UnityEngine.Time.unscaledTime + seconds;
                Say(line, $"a terminal entered within {seconds:0.#} s shows the menu without a controller");
                return;
        }
        Say(line, $"no command; the commands: {Commands}");
    }

    // Each part's own description, a line each; one that fails doesn't keep the others back
    static void State(string line)
    {
        var parts = new (string Name, Func<string> Describe)[]
        {
            ("aim assist", AimAssist.Describe), ("buttons", Buttons.Describe), ("comms", Comms.Describe),
            ("controllers tab", ControllersPage.Describe), ("hud buttons", HudButtons.Describe),
            ("menu pad", MenuPad.Describe), ("notebook", Notebook.Describe),
        };
        foreach (var (name, describe) in parts)
        {
            try
            {
                string said = describe();
                Say(line, said.StartsWith(name, StringComparison.OrdinalIgnoreCase) ? said : $"{name}: {said}");
            }
            catch (Exception e) { if (_errors++ < 10) Plugin.L.LogError($"test: {line}: {name} failed ({e.Message})"); }
        }
    }

    static void Say(string line, string answer) => Plugin.L.LogInfo($"test: {line}: {answer}");
}
