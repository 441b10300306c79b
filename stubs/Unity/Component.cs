// Stand-in for UnityEngine: Component, Behaviour, MonoBehaviour, Transform and RectTransform (plain).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject?.transform;

        public override string name
        {
            get => gameObject != null ? gameObject.name : base.name;
            set { if (gameObject != null) gameObject.name = value; else base.name = value; }
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class Transform : Component
    {
        internal List<Transform> children = new();
        internal Transform parentTransform;

        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; } = Quaternion.identity;
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;
        public int childCount => children.Count;

        public Transform parent { get => parentTransform; set => SetParent(value); }

        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform newParent) => SetParent(newParent, true);

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            for (Transform node = newParent; node != null; node = node.parentTransform)
                if (ReferenceEquals(node, this))
                    throw new System.InvalidOperationException("A transform cannot become its own descendant.");
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; }
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        // Bottom-left, top-left, top-right, bottom-right, unrotated around position.
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            float left = position.x - pivot.x * sizeDelta.x, bottom = position.y - pivot.y * sizeDelta.y;
            float right = left + sizeDelta.x, top = bottom + sizeDelta.y;
            fourCornersArray[0] = new Vector3(left, bottom, position.z);
            fourCornersArray[1] = new Vector3(left, top, position.z);
            fourCornersArray[2] = new Vector3(right, top, position.z);
            fourCornersArray[3] = new Vector3(right, bottom, position.z);
        }
    }
}
