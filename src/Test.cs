namespace PadAssist;

// The check commands (issue "Checks" fills this in).
internal static class Test
{
    internal static void Init() { }

    internal static void Update() { }
}
