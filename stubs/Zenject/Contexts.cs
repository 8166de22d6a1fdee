// Stand-in for Zenject's MonoInstaller, Context, ProjectContext and SceneContext: build a container from
// installers, inject the context's MonoBehaviours, resolve NonLazy bindings and initialize.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenject
{
    public class MonoInstaller : MonoBehaviour
    {
        protected DiContainer Container { get; private set; }

        public virtual void InstallBindings() { }

        internal void Install(DiContainer container)
        {
            Container = container;
            InstallBindings();
        }
    }

    public abstract class Context : MonoBehaviour
    {
        /// <summary>The installers (Zenject's inspector list, set by the host). MonoInstallers on the
        /// context's own object are installed too.</summary>
        public List<MonoInstaller> Installers = new List<MonoInstaller>();

        public DiContainer Container { get; private set; }

        internal void Install(DiContainer parentContainer)
        {
            Container = new DiContainer(parentContainer);
            foreach (var installer in Installers.Concat(GetComponents<MonoInstaller>()).Where(i => i != null).Distinct().ToList())
                installer.Install(Container);
        }

        /// <summary>Injects every MonoBehaviour on these objects (installers and contexts aside). Components
        /// added later to placeholders under these roots (missing scene data) are injected as they come.</summary>
        internal void InjectAll(List<GameObject> objects)
        {
            var behaviours = objects.SelectMany(go => go.GetComponents<MonoBehaviour>())
                .Where(mb => !(mb is MonoInstaller) && !(mb is Context)).ToList();
            // The scene's own components, still waking when this runs, are injected here once, not again by the hook.
            var injected = new HashSet<Component>(behaviours);
            foreach (var go in objects)
                if (go.transform.parent == null && go.componentAdded == null)
                    go.componentAdded = c => { if (c.gameObject.placeholder && c is MonoBehaviour && !injected.Contains(c)) Container.Inject(c); };
            foreach (var mb in behaviours) Container.Inject(mb);
        }
    }

    /// <summary>The container of the services that live across scenes, parent of every scene's container.
    /// Built the first time a SceneContext runs; kept by DontDestroyOnLoad; destroying its object ends it
    /// and the next SceneContext builds a new one.</summary>
    public class ProjectContext : Context
    {
        /// <summary>Set by the host: puts the installers on the new ProjectContext's object (inactive until
        /// the container is built), as Zenject's ProjectContext prefab in Resources would.</summary>
        public static Action<GameObject> PrefabBuilder;

        static ProjectContext instance;

        public static ProjectContext Instance
        {
            get
            {
                if (instance != null && instance.Container != null) return instance;
                instance = (ProjectContext)FindObjectOfType(typeof(ProjectContext));
                bool made = instance == null;
                if (made)
                {
                    var go = new GameObject("ProjectContext");
                    go.SetActive(false);
                    instance = go.AddComponent<ProjectContext>();
                    PrefabBuilder?.Invoke(go);
                }
                if (instance.Container == null) instance.Build();
                if (made) instance.gameObject.SetActive(true);
                return instance;
            }
        }

        void Build()
        {
            DontDestroyOnLoad(gameObject);
            Install(null);
            InjectAll(GetComponentsInChildren<Transform>(true).Select(t => t.gameObject).ToList());
            Container.ResolveRoots();
        }
    }

    /// <summary>A scene's container. Run() (called by the game's SceneLoader in the scene's first Awake)
    /// installs, injects every MonoBehaviour of the scene before its Awake, resolves NonLazy, initializes.</summary>
    public class SceneContext : Context
    {
        public void Run()
        {
            if (Container != null) return;
            var project = ProjectContext.Instance;
            Install(project.Container);
            var scene = gameObject.scene;
            InjectAll(GameObject.Live.Where(g => g.scene.buildIndex == scene.buildIndex && g.scene.name == scene.name).ToList());
            Container.ResolveRoots();
        }
    }
}
