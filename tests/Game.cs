using System;
using System.IO;
using Example;
using PadAssist;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests;

// The one host the tests share: the plug-in is loaded once (a second Load would patch twice), from a config folder laid out
// first so that the load goes through every takeover.
public static class Game
{
    public static readonly string Dir = Directory.CreateTempSubdirectory("padassist-tests-").FullName;
    public static readonly Host Host;
    public static readonly string Loaded;      // what was printed while the plug-in loaded
    public static readonly string LoadedFile;  // the config file as the load left it

    public static string Config => Path.Combine(Dir, "PadAssist.cfg");

    static Game()
    {
        File.WriteAllText(Path.Combine(Dir, "GTFOPadAssist.cfg"),
            "[Controller]\n\nSprint toggle = true\n\n[Aim assist]\n\nRange = 45\n\n" +
            "[Help]\n\nPlayer 1 = On\nPlayer 2 = Off\nCard corner = TopLeft\n");
        File.WriteAllText(Path.Combine(Dir, "GTFOSplitScreen.cfg"),
            "[Controller]\n\nController layout = true\nRun toggle on controllers = false\nNintendo button names = true\n" +
            "Controller buttons player 2 = Jump=X\n");
        Host host = null;
        Loaded = Capture(() => host = Host.Start(Dir));
        Host = host;
        LoadedFile = File.ReadAllText(Config);
        // Every other test starts from the mod's own names
        Settings.TestSet("button names", false);
    }

    // A fresh level with nothing held and the sticks at rest, then the lines
    public static string Level(string then = "") => Run("release LT\nrelease RT\nstick left 0 0\nstick right 0 0\nlevel\n" + then);

    // The pad touched, so that it counts as just used
    public static void Touch() => Run("stick left 0.02 0\nframes 1\nstick left 0 0\nframes 1");

    // A setting written into the plug-in's file as a player would, read again within a second; gives the value it had
    public static string Set(string key, string value)
    {
        string[] lines = File.ReadAllLines(Config);
        int i = Array.FindIndex(lines, l => l.StartsWith(key + " = "));
        string was = lines[i][(key.Length + 3)..];
        lines[i] = $"{key} = {value}";
        Write(string.Join('\n', lines) + "\n");
        Run("frames 70");
        return was;
    }

    // The plug-in's file written anew; its time moved on even where the clock is coarse, so the plug-in sees a change
    public static void Write(string text)
    {
        var was = File.GetLastWriteTimeUtc(Config);
        File.WriteAllText(Config, text);
        if (File.GetLastWriteTimeUtc(Config) <= was) File.SetLastWriteTimeUtc(Config, was.AddMilliseconds(1));
    }

    // Runs the lines, one command each, and returns what was printed meanwhile
    public static string Run(string lines) => Capture(() =>
    {
        foreach (string line in lines.Split('\n')) Host.Run(line);
    });

    static string Capture(Action run)
    {
        var was = Console.Out;
        var to = new StringWriter();
        Console.SetOut(to);
        try { run(); }
        finally { Console.SetOut(was); }
        return to.ToString();
    }
}
