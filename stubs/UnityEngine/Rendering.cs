// Stand-in for Unity's cameras, canvases, renderers, sorting groups and layers: nothing is drawn; what
// the game sets is kept, and a camera maps screen points to the world as an orthographic camera does.
using System.Linq;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5f;
        public float nearClipPlane { get; set; } = 0.3f;
        public RenderTexture targetTexture { get; set; }

        /// <summary>The first enabled camera tagged "MainCamera". A scene always has one in this game:
        /// where the scene builder made none, a blank one is made (missing scene data).</summary>
        public static Camera main
        {
            get
            {
                var found = GameObject.Live.Where(g => g.tag == "MainCamera" && g.activeInHierarchy)
                    .SelectMany(g => g.GetComponents<Camera>()).FirstOrDefault(c => c.enabled);
                if (found != null) return found;
                var go = new GameObject("Main Camera") { tag = "MainCamera" };
                go.transform.localPosition = new Vector3(0, 0, -10);
                return go.AddComponent<Camera>();
            }
        }

        /// <summary>Nothing is drawn.</summary>
        public void Render() { }

        /// <summary>Screen pixels to world units, orthographic: the screen's height spans twice the
        /// orthographic size, centred on the camera; z is the distance in front of the camera.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float height = targetTexture != null ? targetTexture.height : Screen.height;
            float width = targetTexture != null ? targetTexture.width : Screen.width;
            float unitsPerPixel = 2f * orthographicSize / height;
            var camera = transform.position;
            return new Vector3(camera.x + (position.x - width / 2f) * unitsPerPixel,
                camera.y + (position.y - height / 2f) * unitsPerPixel, camera.z + position.z);
        }
    }

    public sealed class Canvas : Behaviour
    {
        /// <summary>Layout is not computed here, so there is nothing to bring up to date.</summary>
        public static void ForceUpdateCanvases() { }
    }

    public class Renderer : Component
    {
        public string sortingLayerName { get; set; } = "Default";
        public int sortingOrder { get; set; }
    }

    public class MeshRenderer : Renderer { }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public struct LayerMask
    {
        static readonly string[] builtIn = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };

        /// <summary>Unity's built-in layers; -1 for a name that is none of them.</summary>
        public static int NameToLayer(string layerName) => System.Array.IndexOf(builtIn, layerName);
    }
}

namespace UnityEngine.Rendering
{
    public sealed class SortingGroup : Behaviour
    {
        public string sortingLayerName { get; set; } = "Default";
        public int sortingOrder { get; set; }
    }
}
