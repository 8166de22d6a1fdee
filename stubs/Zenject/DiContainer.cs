// Stand-in for Zenject's DiContainer: bindings, lookups that fall back to the parent container,
// constructor and [Inject] member injection, AsSingle, NonLazy, IInitializable and prefab instantiation.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Zenject
{
    /// <summary>
    /// When several bindings match a contract and id, this stub takes the first one added, unlike
    /// Zenject, whose single-value Resolve throws on multiple matches.
    /// </summary>
    public class DiContainer
    {
        readonly DiContainer parent;
        readonly List<Binding> bindings = new List<Binding>();
        readonly Dictionary<(Type, object), object> singletons = new Dictionary<(Type, object), object>();
        readonly HashSet<(Type, object)> creating = new HashSet<(Type, object)>();

        public DiContainer(DiContainer parentContainer = null)
        {
            parent = parentContainer;
        }

        public ConcreteIdBinderGeneric<TContract> Bind<TContract>()
        {
            var binding = new Binding(typeof(TContract));
            bindings.Add(binding);
            return new ConcreteIdBinderGeneric<TContract>(binding);
        }

        /// <summary>Binds T and every interface T implements to the same binding.</summary>
        public FromBinderGeneric<T> BindInterfacesAndSelfTo<T>()
        {
            var binding = new Binding(typeof(T));
            binding.Contracts.AddRange(typeof(T).GetInterfaces());
            bindings.Add(binding);
            return new FromBinderGeneric<T>(binding);
        }

        public T Resolve<T>() => (T)Resolve(typeof(T), null, false);

        public T TryResolve<T>() where T : class => (T)Resolve(typeof(T), null, true);

        /// <summary>Fills the object's [Inject] fields and properties (base class first), then calls its
        /// [Inject] methods (base class first; an overridden one once).</summary>
        public void Inject(object injectable)
        {
            var info = InjectInfo.For(injectable.GetType());
            foreach (var member in info.Members)
                member.Set(injectable, Resolve(member.Type, member.Id, false));
            foreach (var method in info.Methods)
                method.Invoke(injectable, BindingFlags.DoNotWrapExceptions, null, Arguments(method), null);
        }

        /// <summary>Copies the prefab and injects every component of the copy before its Awake; components
        /// added to the copy later (placeholders' on-demand components) are injected too.</summary>
        public GameObject InstantiatePrefab(Object prefab, Action<GameObject> beforeActivate = null)
        {
            if (prefab == null) throw new ArgumentException("The prefab to instantiate is null.");
            var source = prefab as GameObject ?? ((Component)prefab).gameObject;
            bool wasActive = source.activeSelf;
            var hook = source.componentAdded;
            GameObject copy;
            source.SetActiveQuiet(false);
            source.componentAdded = null;
            try { copy = Object.Instantiate(source); }
            finally
            {
                source.SetActiveQuiet(wasActive);
                source.componentAdded = hook;
            }
            var components = copy.GetComponentsInChildren<Component>(true);
            copy.componentAdded = Inject;
            foreach (var c in components)
                if (!(c is Transform)) Inject(c);
            beforeActivate?.Invoke(copy);
            if (wasActive) copy.SetActive(true);
            return copy;
        }

        internal object Resolve(Type type, object id, bool optional)
        {
            if (type == typeof(DiContainer) && id == null) return this;
            for (var c = this; c != null; c = c.parent)
            {
                var binding = c.bindings.FirstOrDefault(b => b.Contracts.Contains(type) && Equals(b.Id, id));
                if (binding != null) return c.Provide(binding);
            }
            if (optional) return null;
            // This stub throws InvalidOperationException here, while Zenject throws its own
            // ZenjectException.
            throw new InvalidOperationException("Zenject: nothing is bound to " + type.Name + (id != null ? " with id " + id : ""));
        }

        object Provide(Binding b)
        {
            if (b.Kind == BindingKind.Instance) return b.Instance;
            if (b.Kind == BindingKind.Resolve) return Resolve(b.Concrete, null, false);
            var key = (b.Concrete, b.Source);
            if (b.Single && singletons.TryGetValue(key, out var existing)) return existing;
            if (!creating.Add(key)) throw new InvalidOperationException("Zenject: circular dependency while creating " + b.Concrete.Name);
            try
            {
                switch (b.Kind)
                {
                    case BindingKind.New:
                        return Instantiate(b.Concrete, b.Single ? key : ((Type, object)?)null);
                    case BindingKind.Factory:
                        var made = b.Create(this);
                        if (b.Single) singletons[key] = made;
                        return made;
                    default:
                        Component component = null;
                        // The component is known before the copy wakes, so what its Awake makes can be injected with it.
                        InstantiatePrefab((Object)b.Source, copy =>
                        {
                            component = copy.GetComponentsInChildren<Component>(true).FirstOrDefault(b.Concrete.IsInstanceOfType)
                                ?? copy.GetComponent(b.Concrete);
                            if (component == null) throw new InvalidOperationException("Zenject: the prefab has no " + b.Concrete.Name);
                            if (b.Single) singletons[key] = component;
                        });
                        return component;
                }
            }
            finally { creating.Remove(key); }
        }

        /// <summary>Creates a plain object through its constructor with the most parameters, registers it as
        /// a singleton if asked (so circular field dependencies resolve), then injects it.</summary>
        internal object Instantiate(Type type, (Type, object)? singletonKey)
        {
            if (type.IsAbstract || typeof(Component).IsAssignableFrom(type))
                throw new InvalidOperationException("Zenject: cannot create " + type.Name + " with new");
            var ctors = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public);
            if (ctors.Length == 0) ctors = type.GetConstructors(BindingFlags.Instance | BindingFlags.NonPublic);
            var ctor = ctors.OrderByDescending(c => c.GetParameters().Length).First();
            var obj = ctor.Invoke(BindingFlags.DoNotWrapExceptions, null, Arguments(ctor), null);
            if (singletonKey != null) singletons[singletonKey.Value] = obj;
            Inject(obj);
            return obj;
        }

        object[] Arguments(MethodBase method) =>
            method.GetParameters().Select(p => Resolve(p.ParameterType, p.GetCustomAttribute<InjectAttribute>()?.Id, false)).ToArray();

        /// <summary>Resolves the NonLazy bindings, then calls Initialize() once on each IInitializable
        /// binding, in binding order. Only this container's bindings.</summary>
        internal void ResolveRoots()
        {
            foreach (var b in bindings.ToList())
                if (b.NonLazy) Provide(b);
            var done = new HashSet<object>(ReferenceEqualityComparer.Instance);
            foreach (var b in bindings.ToList())
                if (b.Contracts.Contains(typeof(IInitializable)) && Provide(b) is IInitializable initializable && done.Add(initializable))
                    initializable.Initialize();
        }
    }

    /// <summary>A type's [Inject] fields, properties and methods, found once.</summary>
    internal sealed class InjectInfo
    {
        public sealed class Member
        {
            public Type Type;
            public object Id;
            public Action<object, object> Set;
        }

        static readonly Dictionary<Type, InjectInfo> cache = new Dictionary<Type, InjectInfo>();

        public readonly List<Member> Members = new List<Member>();
        public readonly List<MethodInfo> Methods = new List<MethodInfo>();

        public static InjectInfo For(Type type)
        {
            lock (cache) return cache.TryGetValue(type, out var info) ? info : cache[type] = Find(type);
        }

        static InjectInfo Find(Type type)
        {
            var info = new InjectInfo();
            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType) chain.Insert(0, t);
            var seen = new HashSet<MethodInfo>();
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            foreach (var t in chain)
            {
                foreach (var f in t.GetFields(flags))
                {
                    var attr = f.GetCustomAttribute<InjectAttribute>();
                    if (attr != null) info.Members.Add(new Member { Type = f.FieldType, Id = attr.Id, Set = f.SetValue });
                }
                foreach (var p in t.GetProperties(flags))
                {
                    var attr = p.GetCustomAttribute<InjectAttribute>();
                    if (attr != null && p.CanWrite) info.Members.Add(new Member { Type = p.PropertyType, Id = attr.Id, Set = p.SetValue });
                }
                foreach (var m in t.GetMethods(flags))
                {
                    // An override is called through its base definition (a virtual call), so only once.
                    var root = m.GetBaseDefinition();
                    if ((m.IsDefined(typeof(InjectAttribute), false) || root.IsDefined(typeof(InjectAttribute), false)) && seen.Add(root))
                        info.Methods.Add(root);
                }
            }
            return info;
        }
    }
}
