// Stands in for the BetterTerminal plug-in: its plug-in class and its terminal input reservation registry.
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Unity.IL2CPP;

namespace BetterTerminal
{
    [BepInPlugin("BetterTerminal", "BetterTerminal", "1.0.0")]
    public partial class Plugin : BasePlugin
    {
        public override void Load() { }
    }

    public static partial class TerminalInputReservationRegistry
    {
        // What other plug-ins handed in: each says per terminal SyncID whether it holds that terminal's input
        public static readonly List<Func<uint, bool>> Reservations = new();

        public static void Register(Func<uint, bool> reserved) { if (reserved != null) Reservations.Add(reserved); }

        public static bool IsReserved(uint terminal) => Reservations.Exists(r => r(terminal));
    }
}
