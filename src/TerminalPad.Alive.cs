namespace PadAssist
{
    internal static partial class TerminalPad
    {
        private static bool Alive(Session s) => false;
    }
}
