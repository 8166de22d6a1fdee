// Stand-in only, not a Unity API: what a host's scene builder says about the scene data that is not
// here. A blank object stands for a scene object whose other components are missing (it answers
// GetComponent with a new one); a field left empty is a reference the scene leaves null.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static class SceneData
    {
        static readonly ConditionalWeakTable<Component, HashSet<string>> empty = new ConditionalWeakTable<Component, HashSet<string>>();

        public static GameObject Blank(string name) => new GameObject(name) { placeholder = true };

        public static void LeaveEmpty(Component component, params string[] fields) =>
            empty.GetOrCreateValue(component).UnionWith(fields);

        internal static bool IsLeftEmpty(Component component, string field) =>
            empty.TryGetValue(component, out var fields) && fields.Contains(field);
    }
}
