namespace PadAssist;

internal static partial class AimAssist
{
    private static void Step(State s) { }
}
