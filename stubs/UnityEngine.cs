// Stand-in for the Unity engine, written for this project and no copy of Unity: only the members
// that the plug-in and the other stand-ins call. Objects have no children, and the asset bundle is
// the placeholder text format of src/assets/odinbear.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }
    }

    public class GameObject : Object
    {
        private readonly List<Component> components = new();
        private readonly HashSet<Component> awakened = new();
        private bool active = true;

        public GameObject(string name) { this.name = name; }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            var component = (Component)Activator.CreateInstance(componentType);
            component.gameObject = this;
            components.Add(component);
            if (active) Wake(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>(bool includeInactive) => GetComponent<T>();

        public void SetActive(bool value)
        {
            active = value;
            if (active) components.ToList().ForEach(Wake);
        }

        // As in Unity, a component's own Awake, public or private, runs once, when its object is on.
        private void Wake(Component component)
        {
            if (!awakened.Add(component)) return;
            component.GetType().GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => gameObject.GetComponentInChildren<T>(includeInactive);
    }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour { }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine($"Warning: {message}");
        public static void LogError(object message) => Console.WriteLine($"Error: {message}");
    }

    public class AssetBundle : Object
    {
        private readonly Dictionary<string, GameObject> prefabs = new();

        // Each line past the '#' lines is "Name" or "Name: Component, Component", naming game classes.
        public static AssetBundle LoadFromStream(Stream stream)
        {
            var bundle = new AssetBundle();
            using var reader = new StreamReader(stream);
            for (string line; (line = reader.ReadLine()) != null;)
            {
                if (line.Trim() is "" || line.StartsWith('#')) continue;
                string[] parts = line.Split(':', 2);
                var prefab = new GameObject(parts[0].Trim());
                foreach (string component in parts.Length > 1 ? parts[1].Split(',') : [])
                    prefab.AddComponent(typeof(AssetBundle).Assembly.GetType(component.Trim(), true));
                bundle.prefabs[prefab.name] = prefab;
            }
            return bundle;
        }

        public T LoadAsset<T>(string name) where T : Object => prefabs.GetValueOrDefault(name) as T;
    }
}
