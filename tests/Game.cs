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
