// Stand-in for Unity's GameObject: the component list, activation (Awake/OnEnable/OnDisable through
// PlayerLoop), component lookups in the object tree, and blank placeholders that add components on demand.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Keeps each object's components and active flag, reports creation, activation and destruction
    /// to PlayerLoop, and searches components up and down the transform tree.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> Live = new List<GameObject>();

        internal readonly List<Component> components = new List<Component>();
        bool active = true;

        /// <summary>A blank placeholder (missing scene data, an unshipped asset): GetComponent adds what is asked.</summary>
        internal bool placeholder;
        internal int placeholderDepth;
        /// <summary>An asset (a prefab loaded from Resources): in no scene, its components never run.</summary>
        internal readonly bool asset;

        /// <summary>Called for each component added to this object or its children (the container injects them).</summary>
        public Action<Component> componentAdded;

        public int layer;
        public string tag = "Untagged";
        public Scene scene { get; internal set; }
        public Transform transform { get; }
        public GameObject gameObject => this;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, false) { }

        internal GameObject(string name, bool asset)
        {
            this.name = name;
            this.asset = asset;
            // Every object gets a RectTransform here, where Unity gives a plain Transform to
            // objects outside the UI.
            transform = new RectTransform();
            transform.gameObjectRef = this;
            components.Add(transform);
            scene = SceneManagement.SceneManager.GetActiveScene();
            if (!asset) Live.Add(this);
        }

        public bool activeSelf => active;

        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var required in r.Types)
                    // A listed type that derives from another (SkeletonAnimation is a SkeletonRenderer) meets both.
                    if (!required.IsAssignableFrom(type) && !r.Types.Any(t => t != required && required.IsAssignableFrom(t))
                        && !components.Any(x => required.IsInstanceOfType(x))) AddComponent(required);
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            PlayerLoop.Created(c);
            return c;
        }

        internal void Attach(Component c)
        {
            c.gameObjectRef = this;
            components.Add(c);
        }

        internal Action<Component> FindComponentAddedHook()
        {
            for (var t = transform; t != null; t = t.parent)
                if (t.gameObject.componentAdded != null) return t.gameObject.componentAdded;
            return null;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            var found = components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
            // On a placeholder, a missing concrete component is added and returned, where Unity's
            // GetComponent returns null.
            if (found == null && placeholder && typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
                found = AddComponent(type);
            return found;
        }

        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        /// <summary>A placeholder that has none in its tree answers as GetComponent does: a new one on itself.</summary>
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var found = GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
            if (found == null && placeholder && (includeInactive || activeInHierarchy)) found = GetComponent<T>();
            return found;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            transform.SelfAndDescendants(includeInactive).SelectMany(t => t.gameObject.GetComponents<T>()).ToArray();

        public T GetComponentInParent<T>()
        {
            // Inactive objects are searched too, where Unity's GetComponentInParent without
            // includeInactive skips them.
            for (var t = transform; t != null; t = t.parent)
            {
                var c = t.gameObject.GetComponents<T>().FirstOrDefault();
                if (c != null) return c;
            }
            return default;
        }

        public void SetActive(bool value)
        {
            if (value == active) return;
            bool wasActive = activeInHierarchy;
            active = value;
            if (wasActive != activeInHierarchy) PlayerLoop.ActivationChanged(this, activeInHierarchy);
        }

        internal void SetActiveQuiet(bool value) => active = value;

        internal override void DestroyNow()
        {
            if (destroyed) return;
            foreach (var child in transform.Children.ToList()) child.gameObject.DestroyNow();
            bool wasActive = activeInHierarchy;
            foreach (var c in components.ToList()) PlayerLoop.DestroyComponent(c, wasActive);
            transform.SetParent(null);
            destroyed = true;
            Live.Remove(this);
        }
    }
}
