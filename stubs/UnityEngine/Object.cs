// Stand-in for the Unity engine (UnityEngine): Object (lifetime, Destroy, Instantiate) and the serialization attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        private string objectName = "";

        // On a Component the name is its GameObject's.
        public string name
        {
            get { return this is Component c ? c.gameObject.name : objectName; }
            set
            {
                if (this is Component c) c.gameObject.name = value;
                else objectName = value;
            }
        }

        public static implicit operator bool(Object o)
        {
            return (object)o != null && !o.destroyed;
        }

        // A destroyed Object equals null; two live references compare by identity.
        public static bool operator ==(Object a, Object b)
        {
            if ((object)a == null) return (object)b == null || b.destroyed;
            if ((object)b == null) return a.destroyed;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return base.Equals(other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        // Takes effect at the end of the frame (Player.Frame).
        public static void Destroy(Object obj)
        {
            if ((object)obj != null) Player.pendingDestroy.Add(obj);
        }

        // Without a parent the clone is a root at the original's world position.
        public static T Instantiate<T>(T original) where T : Object
        {
            return Clone(original, null, true);
        }

        // With a parent the clone keeps the original's local position under it.
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return Clone(original, parent, false);
        }

        private static T Clone<T>(T original, Transform parent, bool atRoot) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject root = CloneTree(source, map);
            root.name = source.name + "(Clone)";
            foreach (var pair in map)
            {
                if (pair.Key is Component c && !(c is Transform)) CopyFields(c, (Component)pair.Value, map);
            }
            if (atRoot) root.transform.localPosition = source.transform.position;
            else root.transform.Attach(parent);
            if (root.activeInHierarchy) Player.Activated(root);
            return (T)map[original];
        }

        // Builds the clone's objects and components without waking them.
        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var clone = new GameObject(source.name) { tag = source.tag, active = source.activeSelf };
            map[source] = clone;
            Transform st = source.transform, ct = clone.transform;
            ct.localPosition = st.localPosition;
            ct.localRotation = st.localRotation;
            ct.localScale = st.localScale;
            ((RectTransform)ct).sizeDelta = ((RectTransform)st).sizeDelta;
            map[st] = ct;
            for (int i = 1; i < source.components.Count; i++)
            {
                map[source.components[i]] = clone.AddRaw(source.components[i].GetType());
            }
            foreach (Transform child in st.children.ToArray())
            {
                CloneTree(child.gameObject, map).transform.Attach(ct);
            }
            return clone;
        }

        // Public and [SerializeField] fields of the type and its bases below Component, as Unity
        // serializes them; events and delegates are not copied.
        private static void CopyFields(Component source, Component clone, Dictionary<Object, Object> map)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = source.GetType(); t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(flags))
                {
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField))) continue;
                    if (f.IsInitOnly || typeof(UnityEventBase).IsAssignableFrom(f.FieldType)
                        || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    f.SetValue(clone, Remap(f.GetValue(source), map));
                }
            }
        }

        // References into the cloned hierarchy point at the clones; arrays and lists are new copies.
        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o) return map.TryGetValue(o, out Object clone) ? clone : o;
            if (value is Array array)
            {
                var copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(array.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list) copy.Add(Remap(item, map));
                return copy;
            }
            return value;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }
}
