// Stand-in for Unity's Object: names, "destroyed means null" comparisons, deferred Destroy,
// Instantiate (subtree clones with serialized fields copied and inner references remapped),
// FindObjectsOfType; also ScriptableObject, TextAsset and the serialization attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;
using UnityEngine.StandIn;

namespace UnityEngine
{
    /// <summary>
    /// Instantiate works in two passes over one map from original to clone: CloneTree first builds
    /// the whole GameObject subtree with empty components of the same types, then CopySerialized
    /// fills each cloned component's serialized fields, so a reference to any object inside the
    /// subtree can be swapped for its clone; the finished copy is attached to the parent and passed
    /// to Player.SyncTree last.
    /// </summary>
    public class Object
    {
        string objectName = "";
        internal bool destroyed;

        public string name
        {
            get => this is Component c ? c.gameObject.objectName : objectName;
            set { if (this is Component c) c.gameObject.objectName = value; else objectName = value ?? ""; }
        }

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => IsNull(this) ? "null" : $"{name} ({GetType().FullName})";

        /// <summary>Removes the object at the end of the frame, or that many seconds later.</summary>
        public static void Destroy(Object obj, float t = 0) { if (!IsNull(obj)) Player.QueueDestroy(obj, t); }
        /// <summary>
        /// The body is empty, so this stub does nothing, while Unity keeps the target alive when a
        /// new scene is loaded.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        /// <summary>The copy Instantiate makes of an object that is neither a GameObject nor a Component.</summary>
        internal virtual Object CloneObject() => (Object)MemberwiseClone();

        public static Object Instantiate(Object original) => Instantiate(original, null);
        public static Object Instantiate(Object original, Transform parent) => Instantiate<Object>(original, parent);
        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var go = original as GameObject ?? (original as Component)?.gameObject;
            if (go == null)
            {
                var copy = original.CloneObject();
                copy.name = original.name + "(Clone)";
                return (T)copy;
            }
            var map = new Dictionary<Object, Object>();
            var clone = CloneTree(go, map);
            clone.name = go.name + "(Clone)";
            foreach (var pair in map)
                if (pair.Key is Component c) CopySerialized(c, pair.Value, map, 0);
            clone.transform.Attach(parent);
            Player.SyncTree(clone);
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var g = new GameObject(source.name, false) { layer = source.layer, tag = source.tag };
            g.activeSelf = source.activeSelf;
            map[source] = g;
            map[source.transform] = g.transform;
            foreach (var c in source.components.Skip(1))
                map[c] = g.Attach((Component)Activator.CreateInstance(c.GetType(), true));
            foreach (var child in source.transform.children)
            {
                var cc = CloneTree(child.gameObject, map).transform;
                cc.parentTransform = g.transform;
                g.transform.children.Add(cc);
            }
            return g;
        }

        // Copies what Unity serializes: public or [SerializeField] fields that are not readonly.
        static void CopySerialized(object from, object to, Dictionary<Object, Object> map, int depth)
        {
            for (var t = from.GetType(); t != null && t != typeof(Component) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute)) || !(f.IsPublic || f.IsDefined(typeof(SerializeField)))) continue;
                    if (CopyValue(f.GetValue(from), map, depth, out var v)) f.SetValue(to, v);
                }
        }

        static bool CopyValue(object v, Dictionary<Object, Object> map, int depth, out object copy)
        {
            copy = v;
            if (v == null || v is string || v.GetType().IsValueType) return true;
            if (v is Object o) { copy = map.TryGetValue(o, out var m) ? m : o; return true; }
            // A UnityEvent field becomes a new empty event in this stub, while Unity copies the
            // event's persistent listeners to the clone.
            if (v is UnityEventBase) { copy = Activator.CreateInstance(v.GetType()); return true; }
            if (depth > 8 || v is Delegate) return false;
            var type = v.GetType();
            if (v is Array a)
            {
                var r = Array.CreateInstance(type.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) if (CopyValue(a.GetValue(i), map, depth + 1, out var e)) r.SetValue(e, i);
                copy = r;
                return true;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var r = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)v) r.Add(CopyValue(item, map, depth + 1, out var e) ? e : null);
                copy = r;
                return true;
            }
            if (!type.IsDefined(typeof(SerializableAttribute), false) || type.Namespace?.StartsWith("System") == true) return false;
            copy = Activator.CreateInstance(type, true);
            CopySerialized(v, copy, map, depth + 1);
            return true;
        }

        /// <summary>Components (or GameObjects) of the type on active objects of the scene.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object =>
            Player.roots.ToArray().SelectMany(GameObject.Walk).Where(g => g.activeInHierarchy)
                .SelectMany(g => g.components.Cast<Object>().Prepend(g)).OfType<T>().ToArray();
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Only the constructor runs in this stub, while Unity's CreateInstance also calls the new
        /// object's Awake and OnEnable.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
        public override string ToString() => text;
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }

    /// <summary>AddComponent adds these types first when the object lacks them.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public RequireComponent(Type type) { types = new[] { type }; }
        public RequireComponent(Type type, Type type2) { types = new[] { type, type2 }; }
        public RequireComponent(Type type, Type type2, Type type3) { types = new[] { type, type2, type3 }; }
        internal readonly Type[] types;
    }

    /// <summary>Marks a field of a stand-in base class that prefab loading binds like a script's field.</summary>
    [AttributeUsage(AttributeTargets.Field)] internal sealed class AutoBindAttribute : Attribute { }
}
