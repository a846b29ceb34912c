using System.Text.RegularExpressions;
using LevelGeneration;

namespace PadAssist;

// What terminal screens have shown: items and zones, addresses, the game's
// code words and password parts, and which terminals a locked terminal's
// screen names, so that its password can be pieced together from their parts.
internal static class Notebook
{
    private const int Most = 300;                          // per list, so it stays light

    // Lines already read, per terminal.
    private static readonly HashSet<string> Lines = new();
    public static readonly List<string> Items = new();
    public static readonly List<string> Zones = new();
    public static readonly List<string> Addresses = new();
    public static readonly List<string> Words = new();
    public static readonly List<string> Parts = new();      // "- - - -" layouts seen

    // Per terminal: the part of a password its own screen showed, and for a
    // locked terminal the other terminals its screen names.
    public static readonly Dictionary<string, string> PartAt = new();
    public static readonly Dictionary<string, List<string>> KeysOf = new();

    /// <summary>
    /// Tags become a space rather than nothing, so the words on either side of a tag stay apart.
    /// </summary>
    private static readonly Regex Tag = new("<[^>]*>");
    private static readonly Regex Word = new(@"[A-Z0-9_\-\.\*]+");
    private static readonly Regex Terminal = new(@"TERMINAL_\d+");
    private static readonly Regex Address = new(@"^\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3}$");
    private static readonly Regex Item = new(@"^[A-Z][A-Z0-9\-]*(_[A-Z0-9\-]+)*_\d+[A-Z]?$");
    /// <summary>
    /// Three or more single characters, each followed by one space, as in "R _ _ E", which Take
    /// closes up to "R__E". A word character next to the run stops the match.
    /// </summary>
    private static readonly Regex Spaced = new(@"(?<![A-Z0-9_\-\*\.])(?:[A-Z_\-\*] ){2,}[A-Z_\-\*](?![A-Z0-9_\-\*\.])");

    // The game's own list of code words, upper-cased.
    private static readonly List<string> CodeList = new();
    private static readonly HashSet<string> CodeSet = new();

    public static List<string> CodeWords
    {
        get
        {
            // The game's list is read on first use. While it is null or empty it is tried again on
            // every access, and Clear empties it so the next access reloads it.
            if (CodeList.Count == 0)
            {
                var codes = SerialGenerator.m_codeWords;
                if (codes is not null)
                    foreach (var raw in codes)
                        if (!string.IsNullOrEmpty(raw) && CodeSet.Add(raw.ToUpperInvariant()))
                            CodeList.Add(raw.ToUpperInvariant());
            }
            return CodeList;
        }
    }

    public static void Clear()
    {
        Lines.Clear(); Items.Clear(); Zones.Clear(); Addresses.Clear();
        Words.Clear(); Parts.Clear(); PartAt.Clear(); KeysOf.Clear();
        CodeList.Clear(); CodeSet.Clear();
    }

    public static bool Empty => Lines.Count == 0;

    // Named by what the player sees.
    public static string NameOf(LG_ComputerTerminal terminal) =>
        (terminal.PublicName ?? "").Trim().ToUpperInvariant();

    // The terminal's screen, and for a locked terminal its hint lines too.
    public static void Read(LG_ComputerTerminal terminal)
    {
        // Names are trimmed and upper-cased, the same form the TERMINAL_ pattern finds in
        // upper-cased text, so links and names compare directly.
        string name = NameOf(terminal);
        string held = terminal.HasPasswordPart
            ? (terminal.HeldPasswordPart ?? "").Trim().ToUpperInvariant()
            : "";
        bool locked = terminal.IsPasswordProtected;
        // Hint lines are read before the screen buffer.
        if (locked)
        {
            var hints = terminal.m_terminalLineHintText;
            if (hints is not null)
                foreach (var line in hints)
                    Line(name, held, locked, line);
        }

        var screen = terminal.m_command?.m_screenBuffer;
        if (screen is null) return;

        int n = screen.Count;
        for (int i = 0; i < n; i++)
            Line(name, held, locked, screen[i]);
    }

    private static void Line(string terminal, string held, bool locked, string line)
    {
        if (string.IsNullOrWhiteSpace(line)) return;
        if (!Lines.Add(terminal + "|" + line)) return;      // scans re-read the same lines

        string text = Tag.Replace(line, " ").ToUpperInvariant();
        Take(text);

        // A terminal's own part is recorded once, the first time a line shows it standing alone.
        // It is stored dashed and goes into Parts only if it has a blank.
        if (held.Length > 0 && !PartAt.ContainsKey(terminal) && Stands(text, held))
        {
            PartAt[terminal] = Dashed(held);
            if (IsPart(Dashed(held))) Front(Parts, Dashed(held));
            Plugin.L.LogInfo($"notebook: {terminal}'s screen showed its part of a password");
        }

        // Which other terminals a locked terminal's screen names.
        if (locked)
            foreach (Match link in Terminal.Matches(text))
            {
                // A locked terminal naming itself is not one of its keys. Keys keep the order the
                // names first appeared in, and Known places whole parts by that order.
                if (link.Value == terminal) continue;
                if (!KeysOf.TryGetValue(terminal, out var keys)) KeysOf[terminal] = keys = new();
                if (!keys.Contains(link.Value)) keys.Add(link.Value);
            }
    }

    // Sorts the words of a text into the lists.
    public static void Take(string text)
    {
        // Line passes text already stripped; stripping again changes nothing, and lets raw text be
        // passed in too.
        text = Tag.Replace(text, " ").ToUpperInvariant();
        text = Spaced.Replace(text, m => m.Value.Replace(" ", ""));    // letters written apart
        var codes = CodeWords;

        foreach (Match m in Word.Matches(text))
        {
            // The Word pattern takes '.', so a full stop clings to a word. Trimming drops it but
            // keeps inner dots, as in addresses.
            string w = m.Value.Trim('.');
            // Single characters are not words.
            if (w.Length < 2) continue;

            // The order matters: an address or item name is never taken as a code word or part,
            // and a known code word is never taken as a part.
            if (Address.IsMatch(w)) Front(Addresses, w);
            else if (Item.IsMatch(w)) Front(w.StartsWith("ZONE_") ? Zones : Items, w);
            else if (CodeSet.Contains(w)) Front(Words, w);
            else if (IsPart(Dashed(w)))
            {
                // With the code list known, only patterns some code word fits
                // count as parts.
                if (codes.Count == 0 || codes.Exists(c => Fits(c, Dashed(w))))
                    Front(Parts, Dashed(w));
            }
        }
    }

    // Whether the word stands alone in the text, not inside a longer word.
    private static bool Stands(string text, string word)
    {
        // Tried on the text as it is and with spaced letters closed up, so a part written "A _ B"
        // is still found.
        foreach (var line in new[] { text, Spaced.Replace(text, m => m.Value.Replace(" ", "")) })
        {
            int i = line.IndexOf(word, System.StringComparison.Ordinal);
            while (i >= 0)
            {
                // A letter, digit or filler alongside means the match lies inside a longer word. A
                // space or '.' does not.
                bool left = i == 0 || !Inside(line[i - 1]);
                bool right = i + word.Length >= line.Length || !Inside(line[i + word.Length]);
                if (left && right) return true;
                i = line.IndexOf(word, i + 1, System.StringComparison.Ordinal);
            }
        }
        return false;
    }

    private static bool Inside(char c) =>
        (c is >= 'A' and <= 'Z') || (c is >= '0' and <= '9') || Fillers.IndexOf(c) >= 0;

    private static void Front(List<string> list, string w)
    {
        // An entry already there moves to the front, so lists run newest first without repeats.
        // Past Most, the oldest entry is dropped.
        list.Remove(w);
        list.Insert(0, w);
        if (list.Count > Most) list.RemoveAt(list.Count - 1);
    }

    private const string Fillers = "-_*";

    // Every filler character becomes '-'.
    private static string Dashed(string w)
    {
        // For example, "R_*E" becomes "R--E".
        var chars = w.ToCharArray();
        for (int i = 0; i < chars.Length; i++) if (Fillers.IndexOf(chars[i]) >= 0) chars[i] = '-';
        return new string(chars);
    }

    // A part has letters and blanks and nothing else.
    private static bool IsPart(string w)
    {
        // "ABCD" has no blank and "----" no letter, so neither is a part, nor is anything holding
        // a digit.
        bool hasLetter = false, hasBlank = false;
        foreach (char c in w)
        {
            if (c == '-') hasBlank = true;
            else if (c is >= 'A' and <= 'Z') hasLetter = true;
            else return false;
        }
        return hasLetter && hasBlank;
    }

    private static bool Fits(string word, string part)
    {
        // For example, "R--E" fits "RAKE" but not "RAKES".
        if (word.Length != part.Length) return false;
        for (int i = 0; i < part.Length; i++)
            if (part[i] != '-' && part[i] != word[i]) return false;
        return true;
    }

    // Parts of the same length that agree are merged into one.
    private static List<string> Joined()
    {
        // Each part merges into the first entry it agrees with, and that entry fills in, so the
        // result depends on the order of Parts. For example, "R---" then "--KE" give "R-KE".
        var joined = new List<char[]>();
        foreach (var part in Parts)
        {
            var home = joined.Find(j => j.Length == part.Length && Agree(j, part));
            if (home is null) joined.Add(part.ToCharArray());
            else
                for (int i = 0; i < part.Length; i++)
                    if (home[i] == '-') home[i] = part[i];
        }
        return joined.ConvertAll(j => new string(j));
    }

    private static bool Agree(char[] a, string b)
    {
        for (int i = 0; i < b.Length; i++)
            if (a[i] != '-' && b[i] != '-' && a[i] != b[i]) return false;
        return true;
    }

    /// <summary>The password for a locked terminal as far as it is known:
    /// '-' for characters nothing has shown, or empty.</summary>
    public static string Known(string locked, out List<string> missing)
    {
        missing = new List<string>();
        if (!KeysOf.TryGetValue(locked, out var keys) || keys.Count == 0) return "";

        // A whole part starts at k times its own length, so whole parts are taken to share one
        // length. For example, keys T1, T2, T3 with "AB", "CD" and T3 unseen give width 6 and
        // "ABCD--".
        var shown = new string?[keys.Count];
        int width = 0;          // the widest dashed part
        int span = 0;           // the widest whole part
        for (int i = 0; i < keys.Count; i++)
        {
            if (!PartAt.TryGetValue(keys[i], out shown[i])) missing.Add(keys[i]);
            else if (shown[i]!.IndexOf('-') >= 0) width = System.Math.Max(width, shown[i]!.Length);
            else span = System.Math.Max(span, shown[i]!.Length);
        }
        // Empty when no key's part has been seen yet.
        if (missing.Count == keys.Count) return "";

        // With any dashed part present, the width is the widest dashed part, and whole-part
        // characters past it are dropped.
        if (width == 0) width = span * keys.Count;       // only whole parts: they follow each other
        var joined = new string('-', width).ToCharArray();
        // A dashed part spans the whole word; a whole part is the k-th piece.
        for (int k = 0; k < keys.Count; k++)
        {
            if (shown[k] is not { } part) continue;
            int start = part.IndexOf('-') >= 0 ? 0 : k * part.Length;
            for (int i = 0; i < part.Length && start + i < width; i++)
                if (part[i] != '-') joined[start + i] = part[i];
        }
        return new string(joined);
    }

    /// <summary>What a locked terminal accepts: its coverage spelled out, or
    /// the code words from the shared pool.</summary>
    public static List<string> Password(string locked, string typed)
    {
        typed = (typed ?? "").ToUpperInvariant();
        var found = new List<string>();

        var covered = Known(locked, out var missing);
        // A fully known password is offered only if it starts with what was typed. Fits needs
        // equal length, so a dashed pattern of another width offers no code words.
        if (covered.Length > 0 && covered.IndexOf('-') < 0)
        {
            if (covered.StartsWith(typed, System.StringComparison.Ordinal)) found.Add(covered);
        }
        else if (covered.Length > 0 && Settings.Guess)
            // Dashed: consider the code pool filtered by what is known so far.
            foreach (var w in CodeWords)
                if (Fits(w, covered) && w.StartsWith(typed, System.StringComparison.Ordinal))
                    found.Add(w);

        foreach (var w in Codes(typed))
            if (!found.Contains(w)) found.Add(w);
        return found;
    }

    /// <summary>What can be tried at a prompt: whole words we know, and the
    /// code words that fit the parts we know.</summary>
    public static List<string> Codes(string typed)
    {
        typed = (typed ?? "").ToUpperInvariant();
        var found = new List<string>();
        // Prefix matches are ordinal against the upper-cased input. An empty input matches
        // everything.
        void Add(string w) { if (w.StartsWith(typed, System.StringComparison.Ordinal) && !found.Contains(w)) found.Add(w); }

        // Whole joined parts as they are, dashed ones by the code words they fit.
        foreach (var joined in Joined())
        {
            if (joined.IndexOf('-') < 0) { Add(joined); continue; }
            if (Settings.Guess)
                foreach (var w in CodeWords)
                    if (Fits(w, joined)) Add(w);
        }

        // The list runs: joined whole parts and their fitting code words, then code words seen,
        // then the rest.
        foreach (var w in Words) Add(w);

        // All code words only once something has been typed.
        if (Settings.Guess && typed.Length > 0)
            foreach (var w in CodeWords) Add(w);
        return found;
    }

    /// <summary>
    /// Only the first eight items are listed.
    /// </summary>
    public static string Describe() =>
        $"items {Items.Count} [{string.Join(" ", Items.GetRange(0, System.Math.Min(8, Items.Count)))}], " +
        $"zones [{string.Join(" ", Zones)}], addresses [{string.Join(" ", Addresses)}], " +
        $"code words seen [{string.Join(" ", Words)}], parts [{string.Join(" ", Parts)}], " +
        $"parts by terminal [{string.Join(" ", PartAt.Select(p => p.Key + "=" + p.Value))}], " +
        $"locked terminals [{string.Join("; ", KeysOf.Select(k => k.Key + "<-" + string.Join("+", k.Value) + " known '" + Known(k.Key, out _) + "'"))}], " +
        $"the game's code words {CodeWords.Count}";
}
