// Stand-in for the Unity engine (UnityEngine): Transform and RectTransform (hierarchy and world position).
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    // World position = parent.position + parent.lossyScale * localPosition (componentwise); rotation is
    // stored, not composed.
    public class Transform : Component, IEnumerable
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        internal Transform()
        {
        }

        public Vector3 localPosition { get; set; }

        public Vector3 localScale { get; set; } = Vector3.one;

        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public Quaternion rotation
        {
            // This is the local rotation even under a rotated parent; Unity's rotation is the
            // world one.
            get { return localRotation; }
            set { localRotation = value; }
        }

        public Vector3 position
        {
            get { return parentTransform == null ? localPosition : parentTransform.position + Vector3.Scale(parentTransform.lossyScale, localPosition); }
            set
            {
                if (parentTransform == null)
                {
                    localPosition = value;
                    return;
                }
                Vector3 d = value - parentTransform.position, s = parentTransform.lossyScale;
                localPosition = new Vector3(d.x / s.x, d.y / s.y, d.z / s.z);
            }
        }

        public Vector3 lossyScale => parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale);

        public Transform parent
        {
            get { return parentTransform; }
            set { SetParent(value); }
        }

        public void SetParent(Transform parent)
        {
            SetParent(parent, true);
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Vector3 world = position;
            bool was = gameObject.activeInHierarchy;
            Attach(parent);
            if (worldPositionStays) position = world;
            Player.ActiveChanged(gameObject, was);
        }

        // Moves this transform under parent (null: a root) without keeping the world position.
        internal void Attach(Transform parent)
        {
            if (parentTransform != null) parentTransform.children.Remove(this);
            parentTransform = parent;
            if (parent != null) parent.children.Add(this);
        }

        public int childCount => children.Count;

        public Transform GetChild(int index)
        {
            return children[index];
        }

        // A direct child by name, or a path of names such as "a/b".
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                t = t.children.Find(c => c.gameObject.name == part);
                if (t == null) return null;
            }
            return t;
        }

        public int GetSiblingIndex()
        {
            if (parentTransform != null) return parentTransform.children.IndexOf(this);
            return Player.objects.Where(o => o.transform.parentTransform == null).ToList().IndexOf(gameObject);
        }

        public IEnumerator GetEnumerator()
        {
            return children.ToArray().GetEnumerator();
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; }
    }
}
