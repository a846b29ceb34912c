using CellMenu;

namespace PadAssist;

// The mods tab of the game's settings (issue "Mods tab" fills this in).
static class ModsTab
{
    internal static void Tint(CM_Item tab) { }
}
