// Stand-in for Unity's Component, Behaviour, MonoBehaviour, Transform and RectTransform.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject gameObjectRef;

        public GameObject gameObject => gameObjectRef;
        public Transform transform => gameObjectRef?.transform;
        public override string name { get => gameObjectRef?.name; set => gameObjectRef.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();

        internal override void DestroyNow()
        {
            if (destroyed) return;
            // Destroying the Transform here destroys its whole GameObject; Unity refuses that with
            // an error.
            if (this is Transform) { gameObject.DestroyNow(); return; }
            PlayerLoop.DestroyComponent(this, gameObject.activeInHierarchy);
        }
    }

    public class Behaviour : Component
    {
        internal bool enabledQuiet = true;

        public bool enabled
        {
            get => enabledQuiet;
            set
            {
                if (value == enabledQuiet) return;
                enabledQuiet = value;
                if (gameObject.activeInHierarchy) PlayerLoop.EnabledChanged(this, value);
            }
        }

        public bool isActiveAndEnabled => enabledQuiet && gameObject != null && gameObject.activeInHierarchy;
    }

    /// <summary>Unity calls Awake, OnEnable, Start, Update, OnDisable, OnDestroy and OnApplicationQuit
    /// by name, whatever their access: PlayerLoop does the same by reflection, so none is declared here.</summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine) => PlayerLoop.StartCoroutine(this, routine);

        public void StopAllCoroutines() => PlayerLoop.StopCoroutines(this);

    }

    public class Transform : Component, IEnumerable
    {
        Transform parentRef;
        readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;

        internal IEnumerable<Transform> Children => children;

        public Transform parent { get => parentRef; set => SetParent(value); }

        public Transform root => parentRef == null ? this : parentRef.root;

        public int childCount => children.Count;


        public void SetParent(Transform newParent) => SetParent(newParent, true);

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (newParent == parentRef) return;
            bool wasActive = gameObject.activeInHierarchy;
            var world = position;
            parentRef?.children.Remove(this);
            parentRef = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays) position = world;
            if (newParent != null && gameObject.scene.buildIndex != newParent.gameObject.scene.buildIndex)
                foreach (var t in SelfAndDescendants(true)) t.gameObject.scene = newParent.gameObject.scene;
            if (wasActive != gameObject.activeInHierarchy) PlayerLoop.ActivationChanged(gameObject, !wasActive);
        }

        public Vector3 position
        {
            // The world position is just the sum of local positions up the parent chain; the
            // parents' scale and rotation, which Unity applies, are ignored.
            get => parentRef == null ? localPosition : parentRef.position + localPosition;
            set => localPosition = parentRef == null ? value : value - parentRef.position;
        }

        /// <summary>
        /// Only subtracts the position, without the scale and rotation Unity also undoes.
        /// </summary>
        public Vector3 InverseTransformPoint(Vector3 point) => point - position;


        public Transform Find(string path)
        {
            var t = this;
            foreach (var part in path.Split('/'))
            {
                t = t.children.FirstOrDefault(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }


        public void SetSiblingIndex(int index)
        {
            if (parentRef == null) return;
            parentRef.children.Remove(this);
            parentRef.children.Insert(Math.Max(0, Math.Min(index, parentRef.children.Count)), this);
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        internal IEnumerable<Transform> SelfAndDescendants(bool includeInactive = true)
        {
            if (!includeInactive && !gameObject.activeInHierarchy) yield break;
            yield return this;
            foreach (var c in children.ToList())
                foreach (var d in c.SelfAndDescendants(includeInactive))
                    yield return d;
        }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchoredPosition;
        public Vector2 sizeDelta = new Vector2(100, 100);
        /// <summary>
        /// Always centred on the middle and sized by sizeDelta alone; Unity also takes the pivot
        /// and anchors into account.
        /// </summary>
        public Rect rect => new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y);
    }
}
