// Stand-in for the Unity engine (not Unity itself): the parts that would draw or play, here
// with no output. Renderers, materials, textures, audio, Animator (values kept), Gizmos,
// Camera (perspective rays through the screen), Screen, Canvas, CanvasGroup, RectTransform.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material sharedMaterial;
        [NonSerialized] private bool ownsMaterial;

        /// <summary>
        /// The first read gives the renderer a copy of its own, so changing it touches no other
        /// renderer.
        /// </summary>
        public Material material
        {
            get
            {
                if (!ownsMaterial && sharedMaterial != null) sharedMaterial = new Material(sharedMaterial);
                ownsMaterial = true;
                return sharedMaterial;
            }
            set
            {
                sharedMaterial = value;
                ownsMaterial = true;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
        public Color startColor = Color.white, endColor = Color.white;
        public float startWidth = 1f, endWidth = 1f;
        private Vector3[] positions = new Vector3[0];

        public int positionCount
        {
            get => positions.Length;
            set => Array.Resize(ref positions, value);
        }

        public void SetPositions(Vector3[] newPositions)
        {
            Array.Copy(newPositions, positions, Math.Min(newPositions.Length, positions.Length));
        }
    }

    public class TrailRenderer : Renderer
    {
        public float time = 5f;
        public float startWidth = 1f, endWidth = 1f;
        public Color startColor = Color.white, endColor = Color.white;
    }

    public class Shader : Object
    {
        public static Shader Find(string name)
        {
            // Always returns a new shader with the given name, even for a name that matches no
            // shader. Unity's Shader.Find returns null when it finds nothing.
            return new Shader { name = name };
        }
    }

    public class Material : Object
    {
        public Shader shader;
        public Color color = Color.white;

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "";
        }

        public Material(Material source)
        {
            shader = source.shader;
            color = source.color;
            name = source.name;
        }

        public bool HasProperty(string propertyName)
        {
            // True only for "_Color", whatever the shader. In Unity the answer depends on the
            // properties the material's shader declares.
            return propertyName == "_Color";
        }
    }

    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
        private readonly int width;
        private readonly Color[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            pixels = new Color[width * height];
        }

        public void SetPixel(int x, int y, Color color)
        {
            pixels[y * width + x] = color;
        }

        /// <summary>
        /// Uploads to the GPU in the engine; nothing to upload here.
        /// </summary>
        public void Apply()
        {
        }
    }

    public class Sprite : Object
    {
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        /// <summary>
        /// Plays nothing and creates nothing. Unity's version creates a temporary object with an
        /// AudioSource and destroys it when the clip ends.
        /// </summary>
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
        {
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
        }
    }

    public class RuntimeAnimatorController : Object
    {
    }

    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController;
        public bool applyRootMotion = true;
        private readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();

        public static int StringToHash(string name)
        {
            unchecked
            {
                int hash = (int)2166136261;
                foreach (char c in name) hash = (hash ^ c) * 16777619;
                return hash;
            }
        }

        public void SetBool(int id, bool value)
        {
            bools[id] = value;
        }

        public bool GetBool(int id)
        {
            return bools.TryGetValue(id, out bool value) && value;
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }

        public static void DrawRay(Vector3 from, Vector3 direction)
        {
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080, whereas Unity reports the size of the actual window or display.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;

        /// <summary>
        /// The first enabled camera on an active object tagged MainCamera.
        /// </summary>
        public static Camera main => Engine.objects
            .Where(go => go.activeInHierarchy && go.CompareTag("MainCamera"))
            .Select(go => go.GetComponent<Camera>())
            .FirstOrDefault(c => c != null && c.enabled);

        private float TanHalfFov => (float)Math.Tan(fieldOfView * Math.PI / 360.0);
        private static float Aspect => (float)Screen.width / Screen.height;

        /// <summary>
        /// The ray from the camera through a screen pixel, x from the left and y from the bottom.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 pos)
        {
            float nx = pos.x / Screen.width * 2f - 1f;
            float ny = pos.y / Screen.height * 2f - 1f;
            Vector3 local = new Vector3(nx * TanHalfFov * Aspect, ny * TanHalfFov, 1f);
            return new Ray(transform.position, transform.rotation * local);
        }

        internal Vector3 WorldToScreenPoint(Vector3 world)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (world - transform.position);
            float x = (local.x / (local.z * TanHalfFov * Aspect) + 1f) * 0.5f * Screen.width;
            float y = (local.y / (local.z * TanHalfFov) + 1f) * 0.5f * Screen.height;
            return new Vector3(x, y, local.z);
        }
    }

    public enum RenderMode
    {
        ScreenSpaceOverlay,
        ScreenSpaceCamera,
        WorldSpace
    }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public int sortingOrder;

        /// <summary>
        /// There is no layout to rebuild here.
        /// </summary>
        public static void ForceUpdateCanvases()
        {
        }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
    }

    /// <summary>
    /// Kept beside the Transform of every UI object, for its size.
    /// </summary>
    public class RectTransform : Component
    {
        /// <summary>
        /// Unity's RectTransform derives from Transform and replaces it on UI objects. Here it is a
        /// separate component that holds only a size.
        /// </summary>
        public Vector2 sizeDelta = new Vector2(100f, 100f);
    }
}
