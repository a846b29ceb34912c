// Stands in for the game's Localization: its texts by id, and the reread that sets every shown name again.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Localization;

public static partial class Text
{
    // the language file, as the host loads it
    public static readonly Dictionary<uint, string> Texts = new();
    // what each named thing does when the texts are read again
    public static readonly List<Func<bool>> Readers = new();

    public static string Get(uint id) => Texts.TryGetValue(id, out var s) ? s : $"UNKNOWN ID {id}";

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void UpdateAllTexts() => Readers.RemoveAll(r => !r());
}
