// Stands in for Il2CppSystem: the game's own mscorlib collections and Action, as the plug-in walks and fills them.
namespace Il2CppSystem
{
    public delegate void Action<T>(T obj);
}

namespace Il2CppSystem.Collections.Generic
{
    public partial class List<T> : System.Collections.Generic.List<T> { }

    public partial class Dictionary<TKey, TValue> : System.Collections.Generic.Dictionary<TKey, TValue> { }

    public partial class HashSet<T> : System.Collections.Generic.HashSet<T> { }
}
