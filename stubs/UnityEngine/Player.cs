// Stand-in for the Unity engine (UnityEngine): Player, the frame loop the host drives (HOST surface).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Player
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        // Frames begun so far; a coroutine steps at most once in a frame.
        private static int frameId;

        private const int AwakeMsg = 0, StartMsg = 1, UpdateMsg = 2, OnDisableMsg = 3;
        /// <summary>
        /// Only these four messages are ever sent, so OnEnable, LateUpdate, FixedUpdate and
        /// OnDestroy never run in this stub, unlike Unity.
        /// </summary>
        private static readonly string[] messageNames = { "Awake", "Start", "Update", "OnDisable" };
        private static readonly Dictionary<Type, MethodInfo[]> messages = new Dictionary<Type, MethodInfo[]>();

        public static IEnumerable<GameObject> roots => objects.Where(o => o.transform.parentTransform == null).ToArray();

        // Components created during a frame get Start and Update from the next frame on.
        public static void Frame()
        {
            frameId++;
            Input.BeginFrame();
            Component[] present = components.ToArray();
            foreach (Component c in present)
            {
                if (c is MonoBehaviour mb && Runs(mb) && !mb.started)
                {
                    mb.started = true;
                    if (Send(mb, StartMsg) is IEnumerator routine) mb.StartCoroutine(routine);
                }
            }
            foreach (Component c in present)
            {
                if (c is MonoBehaviour mb && Runs(mb) && mb.started) Send(mb, UpdateMsg);
            }
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.frame < frameId) Step(co);
            }
            foreach (Component c in present)
            {
                if (c is AudioSource source && !source.destroyed) source.Advance(Time.deltaTime);
            }
            Time.frameCount++;
            // Destroys queued while these take effect (e.g. from OnDisable) are done in this frame too.
            for (int i = 0; i < pendingDestroy.Count; i++) DestroyNow(pendingDestroy[i]);
            pendingDestroy.Clear();
            Input.EndFrame();
        }

        public static void Frames(int n)
        {
            for (int i = 0; i < n; i++) Frame();
        }

        // A new scene: every object is gone at once (no OnDisable) and all engine state is back to its start.
        public static void Reset()
        {
            foreach (Object o in objects.Cast<Object>().Concat(components).Concat(pendingDestroy)) o.destroyed = true;
            foreach (Coroutine co in coroutines) co.done = true;
            objects.Clear();
            components.Clear();
            coroutines.Clear();
            pendingDestroy.Clear();
            frameId = 0;
            Time.frameCount = 0;
            Screen.width = 1920;
            Screen.height = 1080;
            Input.Clear();
            Cursor.Clear();
            Shader.found.Clear();
        }

        private static bool Runs(MonoBehaviour mb)
        {
            return !mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy;
        }

        // Calls a message method found by reflection (public or private, on the type or a base);
        // an exception is logged and the caller goes on.
        private static object Send(MonoBehaviour mb, int message)
        {
            Type type = mb.GetType();
            if (!messages.TryGetValue(type, out MethodInfo[] methods))
            {
                methods = new MethodInfo[messageNames.Length];
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                for (int i = 0; i < methods.Length; i++)
                {
                    for (Type t = type; methods[i] == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    {
                        methods[i] = t.GetMethod(messageNames[i], flags, null, Type.EmptyTypes, null);
                    }
                }
                messages[type] = methods;
            }
            if (methods[message] == null) return null;
            try
            {
                return methods[message].Invoke(mb, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        internal static void Wake(Component c)
        {
            if (c.awake) return;
            c.awake = true;
            if (c is MonoBehaviour mb) Send(mb, AwakeMsg);
        }

        // After go's active flag or parent changed: wakes what became active, disables what stopped being.
        internal static void ActiveChanged(GameObject go, bool wasActive)
        {
            bool now = go.activeInHierarchy;
            if (!wasActive && now) Activated(go);
            else if (wasActive && !now) Deactivated(go);
        }

        internal static void Activated(GameObject go)
        {
            foreach (Component c in go.components.ToArray()) Wake(c);
            foreach (Transform child in go.transform.children.ToArray())
            {
                if (child.gameObject.activeSelf) Activated(child.gameObject);
            }
        }

        // OnDisable for the enabled scripts of go and its active children; their coroutines stop.
        internal static void Deactivated(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (c is MonoBehaviour mb) Disable(mb);
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                if (child.gameObject.activeSelf) Deactivated(child.gameObject);
            }
        }

        private static void Disable(MonoBehaviour mb)
        {
            StopAll(mb);
            if (mb.awake && mb.enabled) Send(mb, OnDisableMsg);
        }

        private static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject go)
            {
                if (go.activeInHierarchy) Deactivated(go);
                go.transform.Attach(null);
                Remove(go);
            }
            else if (o is Component c)
            {
                if (c is MonoBehaviour mb && c.gameObject.activeInHierarchy) Disable(mb);
                c.gameObject.components.Remove(c);
                Remove(c);
            }
            else o.destroyed = true;
        }

        private static void Remove(GameObject go)
        {
            foreach (Transform child in go.transform.children) Remove(child.gameObject);
            foreach (Component c in go.components) Remove(c);
            go.destroyed = true;
            objects.Remove(go);
        }

        private static void Remove(Component c)
        {
            if (c is MonoBehaviour mb) StopAll(mb);
            c.destroyed = true;
            components.Remove(c);
        }

        internal static void Step(Coroutine co)
        {
            if (co.done) return;
            co.frame = frameId;
            try
            {
                // The yielded value is never read, so WaitForEndOfFrame, a nested Coroutine or any
                // other instruction just resumes at the next frame's step. Unity instead waits for
                // the end of the frame or for the nested coroutine to finish.
                if (!co.routine.MoveNext()) Stop(co);
            }
            catch (Exception e)
            {
                Stop(co);
                Debug.LogException(e);
            }
        }

        internal static void Stop(Coroutine co)
        {
            co.done = true;
            coroutines.Remove(co);
        }

        internal static void StopAll(MonoBehaviour mb)
        {
            foreach (Coroutine co in coroutines.Where(c => (object)c.owner == mb).ToArray()) Stop(co);
        }
    }
}
