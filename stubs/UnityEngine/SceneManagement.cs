// Stand-in for Unity's UnityEngine.SceneManagement: a scene is what the builder the host registered
// for it creates. Loading destroys every object not kept by DontDestroyOnLoad, at the end of the frame.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct Scene
    {
        internal static readonly Scene DontDestroyOnLoad = new Scene { name = "DontDestroyOnLoad", buildIndex = -1 };

        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
        public bool IsValid() => name != null;
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        static readonly List<(Scene scene, Action build)> registered = new List<(Scene, Action)>();
        static Scene active = new Scene { name = "", buildIndex = -2 };

        /// <summary>The stand-in's own call: the host registers how each scene of the build is made.</summary>
        public static void Register(string name, int buildIndex, Action build)
        {
            registered.RemoveAll(s => s.scene.name == name);
            registered.Add((new Scene { name = name, buildIndex = buildIndex }, build));
        }

        public static Scene GetActiveScene() => active;

        public static void LoadScene(int buildIndex) => LoadSceneAsync(buildIndex);

        public static void LoadScene(string sceneName) => LoadSceneAsync(sceneName);

        public static AsyncOperation LoadSceneAsync(int buildIndex) => Load(registered.First(s => s.scene.buildIndex == buildIndex));

        public static AsyncOperation LoadSceneAsync(string sceneName) => Load(registered.First(s => s.scene.name == sceneName));

        static AsyncOperation Load((Scene scene, Action build) entry)
        {
            var op = new AsyncOperation();
            PlayerLoop.AtEndOfFrame(() =>
            {
                foreach (var go in GameObject.Live.Where(g => g.transform.parent == null && g.scene.buildIndex != Scene.DontDestroyOnLoad.buildIndex).ToList())
                    go.DestroyNow();
                active = entry.scene;
                using (PlayerLoop.DeferAwake()) entry.build();
                op.isDone = true;
            });
            return op;
        }
    }
}
