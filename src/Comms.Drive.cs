namespace PadAssist;

public static partial class Comms
{
    private static void Drive(int n) { }
}
