// Stand-in for the Unity engine's objects (UnityEngine): game objects, components, transforms and the UI
// text, with only the members the game calls. Awake, Start and Update are found by name, as Unity does.
using System.Collections;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        public static implicit operator bool(Object exists) => !(exists is null) && !exists.destroyed;

        /// <summary>
        /// Marks the object destroyed at once, unlike Unity, which defers destruction to the end of
        /// the frame; for a game object this stub also leaves child objects alive, where Unity
        /// destroys them too.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is null)
            {
                return;
            }
            obj.destroyed = true;
            if (obj is GameObject gameObject)
            {
                gameObject.transform.parent = null;
                gameObject.components.ForEach(component => component.destroyed = true);
            }
        }

        /// <summary>
        /// Returns a blank game object with no components, unlike Unity, which copies the original
        /// along with its components.
        /// </summary>
        public static Object Instantiate(Object original) => new GameObject(original.name + "(Clone)");
    }

    public class GameObject : Object
    {
        public readonly Transform transform;
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            transform = new Transform { gameObject = this };
        }

        /// <summary>Adds a component; fields sets what a scene would have serialized, before Awake runs.</summary>
        public T AddComponent<T>(Action<T> fields = null) where T : Component, new()
        {
            T component = new T { gameObject = this };
            fields?.Invoke(component);
            components.Add(component);
            Engine.Add(component);
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
    }

    public class MonoBehaviour : Component
    {
        public void StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
    }

    public class Transform : Component, IEnumerable
    {
        private readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;
        public Vector3 position;

        public Transform parent
        {
            get => parentTransform;
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        public int childCount => children.Count;

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public static class Resources
    {
        /// <summary>A blank object for a file under the build's Resources folder, null otherwise.</summary>
        public static Object Load(string path, Type systemTypeInstance)
        {
            string folder = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path));
            bool exists = Directory.Exists(folder) && Directory.GetFiles(folder, Path.GetFileName(path) + ".*").Length > 0;
            return exists ? new GameObject(Path.GetFileName(path)) : null;
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text;
    }
}
