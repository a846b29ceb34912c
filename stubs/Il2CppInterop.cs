// Stands in for Il2CppInterop.Runtime: the wrapper base of every game and Unity object, its arrays and delegate conversion.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace Il2CppInterop.Runtime.InteropTypes
{
    public partial class Il2CppObjectBase
    {
        static long _next = 0x1000;

        // A new native object per wrapper; a wrapper made from a pointer takes that one
        public Il2CppObjectBase() { Pointer = (IntPtr)Interlocked.Add(ref _next, 16); }
        public Il2CppObjectBase(IntPtr pointer) { Pointer = pointer; }

        public IntPtr Pointer { get; }
        public bool WasCollected { get; set; }

        public T TryCast<T>() where T : class => this as T;
        public T Cast<T>() where T : class => this as T ?? throw new InvalidCastException($"{GetType().Name} is no {typeof(T).Name}");
        public Type GetIl2CppType() => GetType();
    }
}

namespace Il2CppInterop.Runtime.InteropTypes.Arrays
{
    public partial class Il2CppReferenceArray<T> : IEnumerable<T> where T : class
    {
        readonly T[] _items;
        public Il2CppReferenceArray(T[] items) { _items = items; }
        public int Length => _items.Length;
        public T this[int i] => _items[i];
        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)_items).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => _items.GetEnumerator();
        public static implicit operator Il2CppReferenceArray<T>(T[] items) => items == null ? null : new Il2CppReferenceArray<T>(items);
    }
}

namespace Il2CppInterop.Runtime
{
    public static partial class DelegateSupport
    {
        // A managed delegate as the game's delegate type (here a C# delegate of the same shape)
        public static T ConvertDelegate<T>(Delegate d) where T : Delegate =>
            d == null ? null : (T)Delegate.CreateDelegate(typeof(T), d.Target, d.Method);
    }
}
