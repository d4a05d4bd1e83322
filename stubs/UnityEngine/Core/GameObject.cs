// Stand-in for the engine's GameObject (UnityEngine): components, tag, layer, activation with OnEnable/OnDisable, Find, messages.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeFlag = true;
        internal bool isTemplate;
        internal int sceneHandle;
        Transform transformRef;
        string tagName = "Untagged";

        /// <summary>
        /// Any int is accepted, unlike Unity, which logs an error for a layer outside 0 to 31.
        /// </summary>
        public int layer;
        public Transform transform => transformRef;
        public GameObject gameObject => this;
        /// <summary>
        /// Any string is accepted, and null becomes "Untagged"; Unity throws for a tag that is not
        /// defined in the project.
        /// </summary>
        public string tag { get => tagName; set => tagName = value ?? "Untagged"; }
        /// <summary>
        /// This is a plain string comparison, whereas Unity also reports an error when the tag is
        /// not defined.
        /// </summary>
        public bool CompareTag(string tag) => tagName == tag;
        public bool activeSelf => activeFlag;
        public bool activeInHierarchy => !destroyed && ActiveInTree && !transformRef.root.gameObject.isTemplate;
        internal bool ActiveInTree => activeFlag && (transformRef.parent == null || transformRef.parent.gameObject.ActiveInTree);
        public Scene scene => new Scene(transformRef.root.gameObject.sceneHandle);

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, new Type[0]) { }
        public GameObject(string name, params Type[] components)
        {
            base.name = name;
            sceneHandle = SceneManager.ActiveHandle;
            Type tt = components.FirstOrDefault(t => typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform);
            transformRef = (Transform)CreateComponent(tt);
            Host.Register(this);
            foreach (var t in components) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        internal Component CreateComponent(Type type)
        {
            var c = (Component)RuntimeHelpers.GetUninitializedObject(type);
            c.owner = this;
            var ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            ctor?.Invoke(c, null);
            components.Add(c);
            return c;
        }

        // Replaces the Transform by a subclass (RectTransform), keeping its pose and place in the hierarchy.
        internal Transform ReplaceTransform(Type type)
        {
            var old = transformRef;
            components.Remove(old);
            var t = (Transform)CreateComponent(type);
            components.Remove(t);
            components.Insert(0, t);
            t.TakeOver(old);
            old.destroyed = true;
            transformRef = t;
            return t;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
                return type.IsInstanceOfType(transformRef) ? null : ReplaceTransform(type);
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var rt in req.types)
                    if (rt != null && GetComponent(rt) == null) AddComponent(rt);
            var c = CreateComponent(type);
            if (activeInHierarchy) Host.Activate(c);
            return c;
        }

        internal IEnumerable<Component> Live => components.Where(c => !c.destroyed);

        public T GetComponent<T>() { foreach (var c in components) if (!c.destroyed && c is T t) return t; return default; }
        public Component GetComponent(Type type) => Live.FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponents<T>() => Live.OfType<T>().ToArray();
        public Component[] GetComponents(Type type) => Live.Where(type.IsInstanceOfType).ToArray();

        IEnumerable<GameObject> Descendants(bool includeInactive)
        {
            if (!includeInactive && !ActiveInTree) yield break;
            yield return this;
            foreach (var child in transformRef.children.ToArray())
                foreach (var go in child.gameObject.Descendants(includeInactive)) yield return go;
        }
        IEnumerable<GameObject> Ancestors(bool includeInactive)
        {
            for (var t = transformRef; t != null; t = t.parent)
                if (includeInactive || t.gameObject.ActiveInTree) yield return t.gameObject;
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => SearchedTree(includeInactive).SelectMany(g => g.Live).OfType<T>().FirstOrDefault();
        public Component GetComponentInChildren(Type type) => SearchedTree(false).SelectMany(g => g.Live).FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => SearchedTree(includeInactive).SelectMany(g => g.Live).OfType<T>().ToArray();
        public Component[] GetComponentsInChildren(Type type) => GetComponentsInChildren(type, false);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive) => SearchedTree(includeInactive).SelectMany(g => g.Live).Where(type.IsInstanceOfType).ToArray();
        // GetComponent(s)InChildren always searches the object it is called on, active or not; includeInactive only picks the children.
        IEnumerable<GameObject> SearchedTree(bool includeInactive) =>
            new[] { this }.Concat(transformRef.children.ToArray().SelectMany(c => c.gameObject.Descendants(includeInactive)));
        public T GetComponentInParent<T>() => Ancestors(false).SelectMany(g => g.Live).OfType<T>().FirstOrDefault();
        public Component GetComponentInParent(Type type) => Ancestors(false).SelectMany(g => g.Live).FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);
        public T[] GetComponentsInParent<T>(bool includeInactive) => Ancestors(includeInactive).SelectMany(g => g.Live).OfType<T>().ToArray();

        public void SetActive(bool value)
        {
            if (activeFlag == value) return;
            Host.ChangeActivation(this, () => activeFlag = value);
        }

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options) => Messages.Send(new[] { this }, methodName, value, options);
        public void BroadcastMessage(string methodName) => BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void BroadcastMessage(string methodName, object parameter) => BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver);
        public void BroadcastMessage(string methodName, SendMessageOptions options) => BroadcastMessage(methodName, null, options);
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) => Messages.Send(Descendants(false).ToArray(), methodName, parameter, options);
        public void SendMessageUpwards(string methodName) => SendMessageUpwards(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessageUpwards(string methodName, object value) => SendMessageUpwards(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessageUpwards(string methodName, SendMessageOptions options) => SendMessageUpwards(methodName, null, options);
        public void SendMessageUpwards(string methodName, object value, SendMessageOptions options) => Messages.Send(Ancestors(false).ToArray(), methodName, value, options);

        public static GameObject Find(string name)
        {
            if (name.Contains('/'))
            {
                var parts = name.Trim('/').Split('/');
                foreach (var root in Host.SceneObjects().Where(g => g.transform.parent == null && g.activeInHierarchy && g.name == parts[0]))
                {
                    var t = root.transform.Find(string.Join("/", parts.Skip(1)));
                    if (parts.Length == 1) return root;
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return Host.SceneObjects().FirstOrDefault(g => g.activeInHierarchy && g.name == name);
        }
        public static GameObject FindWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
        public static GameObject FindGameObjectWithTag(string tag) => FindWithTag(tag);
        /// <summary>
        /// An undefined tag just finds nothing here, unlike Unity, which throws for it.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) => Host.SceneObjects().Where(g => g.activeInHierarchy && g.tagName == tag).ToArray();
    }
}
