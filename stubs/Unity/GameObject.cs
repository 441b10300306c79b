// Stand-in for UnityEngine: GameObject (plain scene model: components, hierarchy, messages).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> Live = new();
        internal List<Component> components = new();
        private bool active = true;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] componentTypes)
        {
            this.name = name;
            Attach(Array.IndexOf(componentTypes, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform());
            Live.Add(this);
            foreach (Type type in componentTypes)
                AddComponent(type);
        }

        public Transform transform { get; private set; }
        public GameObject gameObject => this;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value) => active = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(Transform) || componentType == typeof(RectTransform) && transform is RectTransform)
                return transform;
            if (componentType == typeof(RectTransform))
                return ReplaceTransform();
            var component = (Component)Activator.CreateInstance(componentType, true);
            Attach(component);
            Invoke(component, "Awake");
            return component;
        }

        private void Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            if (component is Transform t)
                transform = t;
        }

        private RectTransform ReplaceTransform()
        {
            Transform old = transform;
            var rect = new RectTransform { position = old.position, rotation = old.rotation };
            components[components.IndexOf(old)] = rect;
            rect.gameObject = this;
            transform = rect;
            rect.parentTransform = old.parentTransform;
            if (old.parentTransform != null)
                old.parentTransform.children[old.parentTransform.children.IndexOf(old)] = rect;
            rect.children = old.children;
            foreach (Transform child in rect.children)
                child.parentTransform = rect;
            old.destroyed = true;
            return rect;
        }

        public T GetComponent<T>()
        {
            foreach (Component component in components)
                if (component is T match && !component.destroyed)
                    return match;
            return default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        private void Collect<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
                return;
            foreach (Component component in components)
                if (component is T match && !component.destroyed)
                    found.Add(match);
            foreach (Transform child in transform.children)
                child.gameObject.Collect(found, includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            for (Transform node = transform; node != null; node = node.parent)
            {
                T match = node.gameObject.GetComponent<T>();
                if (match != null)
                    return match;
            }
            return default;
        }

        public void SendMessage(string methodName)
        {
            foreach (Component component in components.ToArray())
                if (!component.destroyed)
                    Invoke(component, methodName);
        }

        internal void DestroyComponent(Component component)
        {
            if (component is Transform)
                throw new InvalidOperationException("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            Invoke(component, "OnDestroy");
            component.destroyed = true;
            components.Remove(component);
        }

        internal void DestroyTree()
        {
            foreach (Transform child in transform.children.ToArray())
                child.gameObject.DestroyTree();
            foreach (Component component in components.ToArray())
            {
                if (component is not Transform)
                    Invoke(component, "OnDestroy");
                component.destroyed = true;
            }
            transform.SetParent(null);
            destroyed = true;
            Live.Remove(this);
        }

        // Shallow copy: each component is member-wise cloned onto the copy, then woken like a new one.
        internal static GameObject CloneTree(GameObject source, Transform parent)
        {
            GameObject copy = Copy(source, parent);
            copy.name = source.name + "(Clone)";
            Wake(copy);
            return copy;
        }

        private static GameObject Copy(GameObject source, Transform parent)
        {
            var copy = (GameObject)ShallowCopy(source);
            copy.components = new List<Component>();
            foreach (Component component in source.components)
            {
                var clone = (Component)ShallowCopy(component);
                if (clone is Transform t)
                {
                    t.children = new List<Transform>();
                    t.parentTransform = null;
                }
                copy.Attach(clone);
            }
            copy.transform.SetParent(parent);
            Live.Add(copy);
            foreach (Transform child in source.transform.children)
                Copy(child.gameObject, copy.transform);
            return copy;
        }

        private static void Wake(GameObject copy)
        {
            foreach (Component component in copy.components.ToArray())
                Invoke(component, "Awake");
            foreach (Transform child in copy.transform.children.ToArray())
                Wake(child.gameObject);
        }
    }
}
