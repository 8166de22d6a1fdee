// Stand-in for missing scene data (not a Unity API): serialized fields that no scene or prefab filled
// get blank placeholders; strings, arrays, lists and serializable classes get the
// empty values Unity's deserializer gives them.
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
    internal static class Placeholders
    {
        const int MaxDepth = 3;

        public static void Fill(Component c)
        {
            if (c.destroyed || c.gameObject.asset || c.gameObject.placeholderDepth >= MaxDepth) return;
            foreach (var f in Serialization.Fields(c.GetType()))
            {
                var value = f.GetValue(c);
                if (value is Object o ? o != null : value != null) continue;
                // A hidden field cannot be set in a scene, so no placeholder object; but it is still
                // serialized, so a hidden list, array or string gets its empty value as any other.
                if (f.IsDefined(typeof(HideInInspector)) && typeof(Object).IsAssignableFrom(f.FieldType)) continue;
                if (SceneData.IsLeftEmpty(c, f.Name)) continue;
                var made = Make(f.FieldType, f.Name, c);
                if (made != null) f.SetValue(c, made);
            }
        }

        /// <summary>A data asset's serialized fields: empty values and blank assets; no scene objects.</summary>
        public static void FillAsset(ScriptableObject asset)
        {
            if (assetDepth >= MaxDepth) return;
            assetDepth++;
            try
            {
                foreach (var f in Serialization.Fields(asset.GetType()))
                {
                    if (f.GetValue(asset) != null || f.FieldType == typeof(GameObject) || typeof(Component).IsAssignableFrom(f.FieldType)) continue;
                    var made = Make(f.FieldType, f.Name, null);
                    if (made != null) f.SetValue(asset, made);
                }
            }
            finally { assetDepth--; }
        }

        [ThreadStatic] static int assetDepth;

        static object Make(Type t, string name, Component owner)
        {
            if (t == typeof(string)) return "";
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (t.IsAbstract || t.IsInterface || t.ContainsGenericParameters) return null;
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>))
                return Activator.CreateInstance(t);
            if (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t))
            {
                var go = new GameObject(name) { placeholder = true, placeholderDepth = owner.gameObject.placeholderDepth + 1 };
                go.transform.SetParent(owner.transform, false);
                if (t == typeof(GameObject)) return go;
                return typeof(Transform).IsAssignableFrom(t) ? go.transform : go.AddComponent(t);
            }
            if (typeof(ScriptableObject).IsAssignableFrom(t))
            {
                var made = ScriptableObject.CreateInstance(t);
                made.name = name;
                return made;
            }
            if (typeof(Object).IsAssignableFrom(t))
            {
                var blank = (Object)Activator.CreateInstance(t, true);
                blank.name = name;
                return blank;
            }
            if (!t.IsValueType && t.IsDefined(typeof(SerializableAttribute)) && t.GetConstructor(Type.EmptyTypes) != null
                && !typeof(IEnumerable).IsAssignableFrom(t))
                return Activator.CreateInstance(t);
            return null;
        }
    }
}
