// Stand-in for Unity's UnityEngine.Object: names, destruction at the end of the frame, the "destroyed
// object equals null" rule, finding live objects and Instantiate (a copy of the object tree).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        string objectName;
        internal bool destroyed;

        public virtual string name { get => objectName; set => objectName = value; }

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (obj != null) PlayerLoop.ScheduleDestroy(obj, t);
        }

        internal virtual void DestroyNow() { destroyed = true; }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            foreach (var t in go.transform.root.SelfAndDescendants()) t.gameObject.scene = Scene.DontDestroyOnLoad;
        }

        public static Object FindObjectOfType(Type type) =>
            GameObject.Live.Where(g => g.activeInHierarchy).SelectMany(g => g.components)
                .FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));

        public static T[] FindObjectsOfType<T>() where T : Object =>
            GameObject.Live.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().ToArray();

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            // The copy is parented only after Instantiate returns, so its Awake and OnEnable have
            // already run without the parent. Unity places the copy under the parent first, so
            // those messages see it there.
            var copy = Instantiate(original);
            (copy as GameObject ?? (copy as Component).gameObject).transform.SetParent(parent, false);
            return copy;
        }

        /// <summary>Copies the object's tree with its components' serialized fields; references inside
        /// the copied tree point at the copies. The copy gets Awake/OnEnable when it is active.</summary>
        public static Object Instantiate(Object original)
        {
            if (original is Component c) return Instantiate(c.gameObject).GetComponent(c.GetType());
            if (!(original is GameObject go))
            {
                // Only the name is copied, and the new instance keeps its constructor's field
                // values. Unity's Instantiate of a non-scene object, such as a ScriptableObject,
                // copies its serialized data as well.
                var clone = (Object)Activator.CreateInstance(original.GetType());
                clone.name = original.name + "(Clone)";
                return clone;
            }
            var map = new Dictionary<Object, Object>();
            var created = new List<Component>();
            GameObject copy;
            using (PlayerLoop.DeferAwake(created))
            {
                copy = CloneTree(go, null, map);
                foreach (var pair in map.ToList())
                    if (pair.Key is Component from) CopyFields(from, (Component)pair.Value, map);
                copy.name = go.name + "(Clone)";
                created.AddRange(copy.transform.SelfAndDescendants().SelectMany(t => t.gameObject.components).Where(x => !(x is Transform)));
            }
            return copy;
        }

        static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name) { layer = source.layer, tag = source.tag, placeholder = source.placeholder };
            copy.SetActiveQuiet(source.activeSelf);
            copy.componentAdded = source.componentAdded;
            if (parent != null) copy.transform.SetParent(parent, false);
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localScale = source.transform.localScale;
            foreach (var comp in source.components)
            {
                if (comp is Transform) continue;
                var clone = (Component)Activator.CreateInstance(comp.GetType(), true);
                copy.Attach(clone);
                if (comp is Behaviour b) ((Behaviour)clone).enabledQuiet = b.enabled;
                map[comp] = clone;
            }
            foreach (Transform child in source.transform.Children.ToList())
                CloneTree(child.gameObject, copy.transform, map);
            return copy;
        }

        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            foreach (var f in Serialization.Fields(from.GetType()))
            {
                // Fields holding plain [Serializable] classes, or arrays and lists of them, are
                // skipped and keep the new component's defaults. Unity copies their contents into
                // the clone.
                if (!Serialization.IsCopyable(f.FieldType)) continue;
                f.SetValue(to, Remap(f.GetValue(from), map));
            }
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(Remap(a.GetValue(i), map), i);
                    return arr;
                case IList l when value.GetType().IsGenericType:
                    var list = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var x in l) list.Add(Remap(x, map));
                    return list;
                default: return value;
            }
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.destroyed, bNull = ReferenceEquals(b, null) || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object exists) => exists != null;

        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;

        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);

        /// <summary>
        /// This uses the short type name, where Unity's ToString gives the full one, as in "Player
        /// (UnityEngine.GameObject)".
        /// </summary>
        public override string ToString() => name + " (" + GetType().Name + ")";
    }

    /// <summary>Which fields Unity serializes, and which of them the stand-in copies.</summary>
    internal static class Serialization
    {
        static readonly Dictionary<Type, FieldInfo[]> cache = new Dictionary<Type, FieldInfo[]>();

        public static FieldInfo[] Fields(Type type)
        {
            lock (cache)
            {
                if (cache.TryGetValue(type, out var fields)) return fields;
                var list = new List<FieldInfo>();
                for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) &&
                            (f.IsPublic || f.IsDefined(typeof(SerializeField))))
                            list.Add(f);
                return cache[type] = list.ToArray();
            }
        }

        public static bool IsCopyable(Type t)
        {
            if (t.IsArray) return IsCopyable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsCopyable(t.GetGenericArguments()[0]);
            return t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t);
        }
    }
}
