// The loader's and the game's part around the plug-in: it is loaded once, then frames and commands run.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Unity.IL2CPP;
using PadAssist;
using UnityEngine;

namespace Example;

public partial class Host
{
    public const float Step = 1f / 60;
    static Host _one;
    static readonly Dictionary<(Type, string), MethodInfo> Calls = new();

    // The plug-in loaded as the loader does it, once per process
    public static Host Start(string configDir)
    {
        if (_one != null) return _one;
        Directory.CreateDirectory(configDir);
        Paths.ConfigPath = configDir;
        _one = new Host();
        Load(new BetterTerminal.Plugin());
        Load(new Plugin());
        IL2CPPChainloader.Instance.Finish();
        return _one;
    }

    static void Load(BasePlugin plugin)
    {
        var meta = plugin.GetType().GetCustomAttribute<BepInPlugin>();
        IL2CPPChainloader.Instance.Plugins[meta.GUID] = new PluginInfo { Metadata = meta, Instance = plugin };
        plugin.Load();
    }

    // A new object under a parent, at a place in it
    static GameObject Child(Transform parent, string name, float x = 0, float y = 0, float z = 0)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = new Vector3(x, y, z);
        return go;
    }

    // A number as the command line gives it
    static float Number(string s) => float.Parse(s, System.Globalization.CultureInfo.InvariantCulture);

    public static void Say(string text) => Console.WriteLine("game: " + text);

    // The plug-in's check commands are read from beside its config file
    public static string CheckFile => Path.Combine(Paths.ConfigPath, Plugin.Name + ".test");

    public void Run(string line)
    {
        string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0) return;
        bool done = true;
        if (w[0] == "frames" && w.Length == 2) Frames(int.Parse(w[1]));
        else if (w[0] == "check" && w.Length > 1) File.AppendAllText(CheckFile, string.Join(' ', w.Skip(1)) + "\n");
        else done = false;
        if (!done) InputCommand(w, ref done);
        if (!done) MenuCommand(w, ref done);
        if (!done) LevelCommand(w, ref done);
        if (!done) TerminalCommand(w, ref done);
        if (!done) SettingsCommand(w, ref done);
        if (!done) HudCommand(w, ref done);
        if (!done) Say($"no command '{line.Trim()}'");
    }

    // Each frame as Unity runs it, at 60 a second: the input's tick, the game's own calls, then the behaviours
    public void Frames(int n)
    {
        for (int i = 0; i < n; i++)
        {
            Time.frameCount++;
            Time.deltaTime = Time.unscaledDeltaTime = Step;
            Time.time += Step;
            Time.unscaledTime += Step;
            InControl.InputManager.Update();
            InputFrame();
            MenuFrame();
            LevelFrame();
            Behave("Update");
            Behave("LateUpdate");
        }
    }

    static void Behave(string what)
    {
        foreach (var b in BasePlugin.Behaviours.ToList())
        {
            if (b == null || !b.enabled || !b.gameObject.activeInHierarchy) continue;
            var key = (b.GetType(), what);
            if (!Calls.TryGetValue(key, out var m))
                Calls[key] = m = b.GetType().GetMethod(what, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            m?.Invoke(b, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
    }

    partial void InputFrame();
    partial void MenuFrame();
    partial void LevelFrame();
    partial void InputCommand(string[] w, ref bool done);
    partial void MenuCommand(string[] w, ref bool done);
    partial void LevelCommand(string[] w, ref bool done);
    partial void TerminalCommand(string[] w, ref bool done);
    partial void SettingsCommand(string[] w, ref bool done);
    partial void HudCommand(string[] w, ref bool done);
    partial void LevelHud();
    partial void LevelTerminals();
}
