// The example: loads the plug-in into the stand-in game and runs the commands read from standard input, one a line.
using System;
using System.IO;
using Example;

var host = Host.Start(args.Length > 0 ? args[0] : Directory.CreateTempSubdirectory("padassist-").FullName);
string line;
while ((line = Console.ReadLine()) != null)
{
    try { host.Run(line); }
    catch (Exception e) { Host.Say($"'{line}' failed: {e.Message}"); }
}
