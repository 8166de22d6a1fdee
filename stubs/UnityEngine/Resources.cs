// Stand-in for Unity's Resources: text assets come from the Resources/ folder copied to the build
// output (name.tsv, .txt, .json); any other asset that is not shipped is a blank placeholder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public TextAsset() { }
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
    }

    public static class Resources
    {
        static readonly string[] textExtensions = { ".tsv", ".txt", ".json", ".csv", ".bytes" };
        static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

        /// <summary>The stand-in's own: what the host knows of a prefab that is not shipped (its data, as a
        /// scene holds it), put on the blank prefab the first time its path is loaded.</summary>
        public static Action<string, GameObject> PrefabBuilder;

        public static string Folder => Path.Combine(AppContext.BaseDirectory, "Resources");


        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type type)
        {
            if (type.IsAssignableFrom(typeof(TextAsset)))
            {
                var file = textExtensions.Select(e => Path.Combine(Folder, path + e)).FirstOrDefault(File.Exists);
                if (file != null) return new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
                if (type == typeof(TextAsset)) return null;
            }
            if (type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                if (!prefabs.TryGetValue(path, out var prefab))
                {
                    prefabs[path] = prefab = new GameObject(Path.GetFileName(path), asset: true) { placeholder = true };
                    PrefabBuilder?.Invoke(path, prefab);
                }
                return typeof(Component).IsAssignableFrom(type) ? prefab.GetComponent(type) : prefab;
            }
            var blank = typeof(ScriptableObject).IsAssignableFrom(type)
                ? ScriptableObject.CreateInstance(type) : (Object)Activator.CreateInstance(type, true);
            blank.name = Path.GetFileName(path);
            return blank;
        }

        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation { isDone = true };
    }
}
