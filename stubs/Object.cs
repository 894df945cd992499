// Stand-in for the Unity engine (not Unity itself): the object model. Object with destroyed
// objects comparing equal to null, deferred Destroy, Instantiate of whole hierarchies,
// GameObject, Component, Behaviour, MonoBehaviour, ScriptableObject and coroutine yields.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] internal bool destroyed;

        public virtual string name { get; set; }

        internal static bool IsNull(Object obj)
        {
            return ReferenceEquals(obj, null) || obj.destroyed;
        }

        public static implicit operator bool(Object obj)
        {
            return !IsNull(obj);
        }

        public static bool operator ==(Object a, Object b)
        {
            return IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return other is Object obj ? this == obj : other == null && destroyed;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public static void Destroy(Object obj)
        {
            Engine.Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            Engine.Destroy(obj, t);
        }

        /// <summary>
        /// There is only one scene here, so nothing is ever unloaded.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return Engine.Instantiate(original, null, false, Vector3.zero, Quaternion.identity);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return Engine.Instantiate(original, parent, false, Vector3.zero, Quaternion.identity);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return Engine.Instantiate(original, parent, true, position, rotation);
        }

        /// <summary>
        /// Only components on active objects are found, as in the engine.
        /// </summary>
        public static T FindFirstObjectByType<T>() where T : Object
        {
            foreach (GameObject go in Engine.objects)
            {
                if (!go.activeInHierarchy) continue;
                foreach (Component c in go.components)
                {
                    if (c is T found && !c.destroyed) return found;
                }
            }
            return null;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true;

        public Transform transform { get; }
        /// <summary>
        /// Any string is accepted as a tag here, whereas Unity throws when a tag that is not
        /// defined in the project is assigned.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            transform.go = this;
            components.Add(transform);
            Engine.objects.Add(this);
        }

        public bool activeSelf => active;

        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            Engine.Refresh(this);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)Engine.AddComponent(this, typeof(T));
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T found) return found;
            }
            return default;
        }

        /// <summary>
        /// Self first, then active children depth first; inactive objects are passed over.
        /// </summary>
        public T GetComponentInChildren<T>()
        {
            if (!activeInHierarchy) return default;
            T found = GetComponent<T>();
            if (found != null) return found;
            foreach (Transform child in transform.children)
            {
                found = child.gameObject.GetComponentInChildren<T>();
                if (found != null) return found;
            }
            return default;
        }

        /// <summary>
        /// Inactive objects on the way up are searched too here, while Unity's GetComponentInParent
        /// without includeInactive passes over components on inactive objects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        public bool CompareTag(string value)
        {
            return tag == value;
        }

        public static GameObject Find(string name)
        {
            // A slash-separated path is compared here as one plain name, while Unity's Find walks
            // such a path through the hierarchy.
            return Engine.objects.Find(go => go.name == name && go.activeInHierarchy);
        }

        public static GameObject FindWithTag(string tag)
        {
            return Engine.objects.Find(go => go.tag == tag && go.activeInHierarchy);
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            // Only a SphereCollider and a MeshRenderer are added here, while Unity's primitive
            // also gets a MeshFilter holding the sphere mesh.
            GameObject go = new GameObject(type.ToString());
            go.AddComponent<SphereCollider>();
            go.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Standard"));
            return go;
        }
    }

    public enum PrimitiveType
    {
        Sphere
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject go;

        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public override string name { get => go.name; set => go.name = value; }

        public bool CompareTag(string value)
        {
            return go.CompareTag(value);
        }

        public T GetComponent<T>()
        {
            return go.GetComponent<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return go.GetComponentInChildren<T>();
        }

        public T GetComponentInParent<T>()
        {
            return go.GetComponentInParent<T>();
        }
    }

    public class Behaviour : Component
    {
        [NonSerialized] internal bool isEnabled = true;
        /// <summary>
        /// awoken: Awake has run; live: OnEnable has run without a matching OnDisable;
        /// started: Start has run.
        /// </summary>
        [NonSerialized] internal bool awoken, live, started;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                Engine.RefreshBehaviour(this);
            }
        }

        public bool isActiveAndEnabled => isEnabled && !destroyed && go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Engine.StartCoroutine(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) routine.done = true;
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new()
        {
            return new T { name = "" };
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal IEnumerator routine;
        internal MonoBehaviour owner;
        internal double resumeAt;
        internal int lastFrame;
        internal bool done;
    }
}
