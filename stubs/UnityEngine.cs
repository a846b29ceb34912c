// Stands in for UnityEngine's object model: Object, GameObject, Component, Behaviour, MonoBehaviour, Transform.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Il2CppInterop.Runtime.InteropTypes;

namespace UnityEngine;

public enum HideFlags { HideAndDontSave = 61 }

public partial class Object : Il2CppObjectBase
{
    public Object() { }
    public Object(IntPtr pointer) : base(pointer) { }

    internal bool _destroyed; // Unity's fake null: the wrapper lives on, compares equal to null
    string _name = "";
    public string name { get => this is Component c && c.gameObject is { } go ? go.name : _name; set { if (this is Component c && c.gameObject is { } go) go.name = value; else _name = value; } }
    public HideFlags hideFlags { get; set; }

    static bool Dead(Object o) => ReferenceEquals(o, null) || o._destroyed;
    public static bool operator ==(Object a, Object b) => Dead(a) ? Dead(b) : !Dead(b) && ReferenceEquals(a, b);
    public static bool operator !=(Object a, Object b) => !(a == b);
    public override bool Equals(object o) => o is Object u ? this == u : o == null && Dead(this);
    public override int GetHashCode() => Pointer.GetHashCode();
    public override string ToString() => $"{name} ({GetType().Name})";

    // Destroyed at once (Unity waits for the frame's end; nothing here reads between).
    public static void Destroy(Object o)
    {
        if (Dead(o)) return;
        if (o is GameObject go)
        {
            go.transform._parent?._children.Remove(go.transform);
            go.transform._parent = null;
            go.Kill();
        }
        else if (o is Component c)
        {
            // Unity refuses to destroy a Transform and logs an error; here the whole object is
            // destroyed instead.
            if (c is Transform && c.gameObject != null) { Destroy(c.gameObject); return; }
            c._destroyed = true;
            c.gameObject?._components.Remove(c);
            MonoBehaviour.Live.Remove(c as MonoBehaviour);
        }
        else o._destroyed = true;
    }

    // A deep copy: the object tree and each component's fields, references inside the tree pointed at the copies.
    public static T Instantiate<T>(T original, Transform parent) where T : Object
    {
        if (Dead(original)) throw new ArgumentException("The Object you want to instantiate is null.");
        var top = original as GameObject ?? ((Component)(object)original).gameObject;
        var map = new Dictionary<Object, Object>();
        var copy = top.CopyTree(map);
        copy.name = top.name + "(Clone)";
        // Every instance field is copied, private and unserialized ones too, while Unity copies
        // only serialized fields. References to objects outside the tree stay shared.
        foreach (var (from, to) in map) if (from is Component && from is not Transform) CopyFields(from, to, map);
        if (parent != null) copy.transform.SetParent(parent, false);
        return (T)map[original];
    }

    // A component made the way IL2CPP wrappers are: its parameterless constructor, else the pointer one.
    internal static Object New(Type t)
    {
        var plain = t.GetConstructor(Type.EmptyTypes);
        if (plain != null) return (Object)plain.Invoke(null);
        return (Object)Activator.CreateInstance(t, new Il2CppObjectBase().Pointer);
    }

    static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
    {
        for (var t = from.GetType(); t != typeof(Component) && t != typeof(Object) && t != typeof(Transform); t = t.BaseType)
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                var v = f.GetValue(from);
                if (v is Object o && map.TryGetValue(o, out var mine)) v = mine;
                f.SetValue(to, v);
            }
    }
}

public partial class GameObject : Object
{
    internal readonly List<Component> _components = new();
    bool _active = true;

    public GameObject(string name) { this.name = name; Attach(new Transform()); }
    public GameObject(string name, params Type[] components)
    {
        this.name = name;
        Attach(components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
        foreach (var t in components) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
    }

    public Transform transform => (Transform)_components[0];
    public int layer { get; set; }
    public bool activeSelf => _active;
    public bool activeInHierarchy => _active && (transform._parent == null || transform._parent.gameObject.activeInHierarchy);
    /// <summary>
    /// Only the flag changes; Unity also calls OnEnable or OnDisable on the object's behaviours.
    /// </summary>
    public void SetActive(bool value) => _active = value;

    Component Attach(Component c)
    {
        c.gameObject = this;
        if (c.WantsRect && transform is not RectTransform) ToRect();
        _components.Add(c);
        if (c is MonoBehaviour m) MonoBehaviour.Live.Add(m);
        return c;
    }

    // A UI component turns the object's Transform into a RectTransform, in place in the tree.
    void ToRect()
    {
        Transform old = transform, r = new RectTransform { gameObject = this, _parent = old._parent,
            _localPosition = old._localPosition, _localRotation = old._localRotation, _localScale = old._localScale };
        if (old._parent != null) old._parent._children[old._parent._children.IndexOf(old)] = r;
        foreach (var ch in old._children) { ch._parent = r; r._children.Add(ch); }
        _components[0] = r;
        old._destroyed = true;
    }

    /// <summary>
    /// No Awake or OnEnable runs here, while Unity calls them when the component is added to an
    /// active object.
    /// </summary>
    public Component AddComponent(Type t) => Attach((Component)New(t));
    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    public T GetComponent<T>() where T : class => _components.OfType<T>().FirstOrDefault();
    public T[] GetComponents<T>() where T : class => _components.OfType<T>().ToArray();
    public T GetComponentInChildren<T>(bool includeInactive = false) where T : class => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

    // Depth first, this object first; inactive objects skipped unless asked for.
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : class
    {
        var found = new List<T>();
        void Walk(GameObject go)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            found.AddRange(go._components.OfType<T>());
            foreach (var c in go.transform._children.ToList()) Walk(c.gameObject);
        }
        Walk(this);
        return found.ToArray();
    }

    internal void Kill()
    {
        _destroyed = true;
        foreach (var c in _components) { c._destroyed = true; MonoBehaviour.Live.Remove(c as MonoBehaviour); }
        foreach (var ch in transform._children) ch.gameObject.Kill();
    }

    internal GameObject CopyTree(Dictionary<Object, Object> map)
    {
        var copy = new GameObject(name) { layer = layer, _active = _active, hideFlags = hideFlags };
        map[this] = copy;
        var t = copy.transform;
        if (transform is RectTransform r)
        {
            copy._components[0] = t = new RectTransform { gameObject = copy };
            r.CopyRect((RectTransform)t);
        }
        t._localPosition = transform._localPosition;
        t._localRotation = transform._localRotation;
        t._localScale = transform._localScale;
        map[transform] = t;
        foreach (var c in _components.Skip(1)) map[c] = copy.Attach((Component)New(c.GetType()));
        foreach (var ch in transform._children) ch.gameObject.CopyTree(map).transform.SetParent(t, false);
        return copy;
    }
}

public partial class Component : Object
{
    public Component() { }
    public Component(IntPtr pointer) : base(pointer) { }
    public GameObject gameObject { get; internal set; }
    internal virtual bool WantsRect => false;
    public Transform transform => gameObject?.transform;
    public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();
    public T GetComponentInChildren<T>(bool includeInactive = false) where T : class => gameObject.GetComponentInChildren<T>(includeInactive);
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : class => gameObject.GetComponentsInChildren<T>(includeInactive);
}

public partial class Behaviour : Component
{
    public Behaviour() { }
    public Behaviour(IntPtr pointer) : base(pointer) { }
    public bool enabled { get; set; } = true;
}

public partial class MonoBehaviour : Behaviour
{
    // Every behaviour on a live object, in the order added, for the host to walk (the menu's pages).
    public static readonly List<MonoBehaviour> Live = new();
    public MonoBehaviour() { }
    public MonoBehaviour(IntPtr pointer) : base(pointer) { }
}

public partial class Transform : Component
{
    internal Transform _parent;
    internal readonly List<Transform> _children = new();
    internal Vector3 _localPosition;
    internal Quaternion _localRotation = Quaternion.identity;
    internal Vector3 _localScale = Vector3.one;

    public Vector3 localPosition { get => _localPosition; set => _localPosition = value; }
    public Quaternion localRotation { get => _localRotation; set => _localRotation = value.normalized; }
    public Vector3 localScale { get => _localScale; set => _localScale = value; }

    public Transform parent => _parent;
    public int childCount => _children.Count;
    public Transform GetChild(int i) => _children[i];

    public Vector3 position
    {
        get => _parent == null ? _localPosition : _parent.TransformPoint(_localPosition);
        set => _localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
    }

    public Quaternion rotation
    {
        get => _parent == null ? _localRotation : _parent.rotation * _localRotation;
        set => _localRotation = (_parent == null ? value : Quaternion.Inverse(_parent.rotation) * value).normalized;
    }

    public Vector3 lossyScale => _parent == null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale);
    public Vector3 forward => rotation * Vector3.forward;

    public void SetParent(Transform p) => SetParent(p, true);

    public void SetParent(Transform p, bool worldPositionStays)
    {
        for (var a = p; a != null; a = a._parent) if (a == this) throw new InvalidOperationException("A transform can't be its own ancestor");
        Vector3 pos = position, scale = lossyScale;
        Quaternion rot = rotation;
        _parent?._children.Remove(this);
        _parent = p;
        p?._children.Add(this);
        if (!worldPositionStays) return;
        position = pos;
        rotation = rot;
        var ps = p == null ? Vector3.one : p.lossyScale;
        _localScale = new(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
    }

    static float Div(float a, float b) => b == 0 ? 0 : a / b;

    public bool IsChildOf(Transform p)
    {
        for (var a = this; a != null; a = a._parent) if (a == p) return true;
        return false;
    }

    // Local to world: scale, rotate, move, then the same for each parent up.
    public Vector3 TransformPoint(Vector3 p)
    {
        var v = _localPosition + _localRotation * Vector3.Scale(_localScale, p);
        return _parent == null ? v : _parent.TransformPoint(v);
    }

    public Vector3 InverseTransformPoint(Vector3 w)
    {
        var v = _parent == null ? w : _parent.InverseTransformPoint(w);
        v = Quaternion.Inverse(_localRotation) * (v - _localPosition);
        return new(Div(v.x, _localScale.x), Div(v.y, _localScale.y), Div(v.z, _localScale.z));
    }

    public Vector3 InverseTransformVector(Vector3 v) => InverseTransformPoint(v) - InverseTransformPoint(Vector3.zero);
}
