// Stand-in for the Unity engine (not Unity itself): Debug (console lines), Time, Resources
// (filled by the host) and the attributes the scripts carry.
using System;
using System.Linq;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("Warning: " + message);
        }
    }

    public static class Time
    {
        public static float time => (float)Engine.time;
        public static float deltaTime { get; internal set; }
    }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            return Engine.resources.Where(r => r.path == path).Select(r => r.asset).OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// The assets of type T at or under path; "" gives all of them.
        /// </summary>
        public static T[] LoadAll<T>(string path) where T : Object
        {
            return Engine.resources.Where(r => path == "" || r.path == path || r.path.StartsWith(path + "/")).Select(r => r.asset).OfType<T>().ToArray();
        }
    }

    public enum RuntimeInitializeLoadType
    {
        AfterSceneLoad
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TextAreaAttribute : Attribute
    {
        public TextAreaAttribute(int minLines, int maxLines)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public RequireComponent(Type requiredComponent)
        {
        }
    }
}
