/*
 * Starts the mod: it picks a config file, passes it to the settings, adds a per-frame driver
 * component and applies each Harmony patch class in the assembly on its own. The driver runs
 * input-side updates in Update, then the HUD and per-player work in LateUpdate. Every step catches
 * its own exceptions, so one failing part leaves the rest running.
 */
using System;
using System.IO;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using BepInEx.Unity.IL2CPP;
using HarmonyLib;
using UnityEngine;

namespace PadAssist
{
    [BepInPlugin(Guid, Name, Version)]
    public class Plugin : BasePlugin
    {
        public const string Guid = "melravel.PadAssist";
        public const string Name = "PadAssist";
        public const string Version = "0.16.1";

        internal static ManualLogSource L;

        // earlier names of this mod's config file: one found under them is renamed
        // to PadAssist.cfg, so the settings in it are kept
        private static readonly string[] OldConfigs =
            new[] { "GTFOPadAssist.cfg", "melravel.GTFOPadAssist.cfg" };

        // PadAssist.cfg, renamed from an older name if only that one exists
        private ConfigFile OwnConfig()
        {
            var mine = Path.Combine(Paths.ConfigPath, Name + ".cfg");
            // Holds the first old file found in array order. The null check ignores any later
            // match, so if both old files exist, GTFOPadAssist.cfg is the one used.
            string have = null;
            foreach (var from in OldConfigs)
                if (have == null && File.Exists(Path.Combine(Paths.ConfigPath, from)))
                    have = Path.Combine(Paths.ConfigPath, from);
            try
            {
                // The move happens only when PadAssist.cfg is absent, so an existing new file
                // always wins and the old file is left where it is.
                if (!File.Exists(mine) && have != null)
                {
                    File.Move(have, mine);
                    L.LogInfo($"config: BepInEx/config/{Path.GetFileName(have)} is now {Name}.cfg (every setting kept)");
                }
                return new ConfigFile(mine, true, new BepInPlugin(Guid, Name, Version));
            }
            catch (Exception e)
            {
                // a config that can't be moved or opened must never cost the whole mod
                if (have == null)
                {
                    L.LogWarning($"config: {Name}.cfg couldn't be used ({e.Message})");
                    // With no old file to fall back on, the mod uses the config BepInEx gives
                    // every plugin.
                    return Config;
                }
                L.LogWarning($"config: {Name}.cfg couldn't be used ({e.Message}); {Path.GetFileName(have)} stays");
                // The old file is opened under its old name, so its settings still apply.
                return new ConfigFile(have, true, new BepInPlugin(Guid, Name, Version));
            }
        }

        public override void Load()
        {
            // L must be set before OwnConfig runs, because OwnConfig logs through it.
            L = base.Log;
            // the settings first
            Settings.Init(OwnConfig());
            Test.Init();
            AddComponent<Driver>();

            var h = new Harmony(Guid);
            // Each class with a HarmonyPatch attribute is patched separately, so one class that
            // fails is logged and the others still apply.
            foreach (var t in AccessTools.GetTypesFromAssembly(typeof(Plugin).Assembly))
            {
                if (t.GetCustomAttributes(typeof(HarmonyPatch), false).Length == 0)
                    continue;
                try { h.CreateClassProcessor(t).Patch(); }
                catch (Exception e) { L.LogError($"patch {t.FullName} failed: {e.Message}"); }
            }

            // once every mod has loaded
            IL2CPPChainloader.Instance.Finished += TerminalPad.KeepFromOthers;

            L.LogInfo($"{Name} {Version} loaded. On a controller: own buttons {(Settings.OwnButtons ? "on" : "off")} " +
                      $"({Buttons.Line(1)} for player 1), sprint toggle {(Settings.SprintToggle ? "on" : "off")}, " +
                      $"button names {Settings.Names}, buttons in the HUD {(Settings.HudButtonsOf(1) ? "on" : "off")} for player 1; " +
                      $"at a terminal a menu of what can be typed there ({(Settings.Terminal ? "on" : "off")}); " +
                      $"aim assist: {Settings.AimText}.");
        }
    }

    public class Driver : MonoBehaviour
    {
        /// <summary>
        /// Safe and the per-player loop share this counter. It counts every error but logs only
        /// while it is below 10, so only the first ten errors of the session are logged.
        /// </summary>
        static int _errors;

        /// <summary>
        /// An IL2CPP-injected component needs this pointer constructor so the runtime can wrap the
        /// native object.
        /// </summary>
        public Driver(IntPtr ptr) : base(ptr) { }

        void Update()
        {
            Safe("settings", Settings.Update);
            Safe("test", Test.Update);
            Safe("terminal", TerminalPad.Update);
            Safe("aim assist", AimAssist.Update);
        }

        // after every Update of this frame
        void LateUpdate()
        {
            Safe("controllers tab", ControllersPage.Update);
            Safe("hud buttons", HudButtons.Update);
            // Read once, so the whole loop works on one set of players and pads.
            var now = Players.Now;
            foreach (int p in now.Numbers)
            {
                // Sprint and Comms share one try. If Sprint throws, that player's Comms is skipped
                // for this frame, while the other players still run.
                try { Sprint.Update(p, now.PadOf(p)); Comms.Update(p); }
                catch (Exception e) { if (_errors++ < 10) Plugin.L.LogError($"player {p}'s controller: {e}"); }
            }
        }

        static void Safe(string what, Action run)
        {
            try { run(); }
            catch (Exception e) { if (_errors++ < 10) Plugin.L.LogError($"{what}: {e}"); }
        }
    }
}
