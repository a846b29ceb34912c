using UnityEngine;

namespace PadAssist;

internal sealed partial class Marks
{
    private bool Ready() => false;

    private void Line(Player.PlayerAgent agent, PUI_InventoryItem inHand) { }
}
