// Stand-in for Unity's ScriptableObject: a data asset. Made by CreateInstance, it gets the empty
// values Unity's deserializer gives its serialized fields, then Awake and OnEnable as in Unity.
using System;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var asset = (ScriptableObject)Activator.CreateInstance(type, true);
            asset.name = "";
            Placeholders.FillAsset(asset);
            asset.Send("Awake");
            asset.Send("OnEnable");
            return asset;
        }

        /// <summary>Unity calls these messages by name, whatever their access.</summary>
        void Send(string message)
        {
            for (var t = GetType(); t != null && t != typeof(ScriptableObject); t = t.BaseType)
            {
                var method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == 0);
                if (method == null) continue;
                try { method.Invoke(this, null); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
                return;
            }
        }
    }
}
