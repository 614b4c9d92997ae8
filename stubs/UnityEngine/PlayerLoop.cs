// Stand-in for Unity's player loop and scene loading: the host registers a builder per scene, boots scene 0 and
// calls Frame once per frame. Life-cycle messages are called by reflection as Unity does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        private static readonly Dictionary<int, Action> s_scenes = new Dictionary<int, Action>();
        private static readonly List<GameObject> s_objects = new List<GameObject>();
        private static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        private static readonly List<AsyncOperation> s_pending = new List<AsyncOperation>();
        private static readonly List<Object> s_toDestroy = new List<Object>();
        private static readonly List<Component> s_loaded = new List<Component>();
        private static readonly Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();
        private static int s_iFrame;
        private static double s_dTime;
        private static int s_iSceneToLoad = -1;
        private static bool s_bLoading;
        internal static bool m_bQuitRequested;

        public static bool isRunning { get; private set; }
        public static int activeScene { get; private set; } = -1;

        public static void AddScene(int iIndex, Action builder)
        {
            s_scenes[iIndex] = builder;
        }

        // Starts the player as a new process would: persistent data folder, clock at zero, scene 0.
        public static void Boot()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            s_iFrame = 0;
            s_dTime = 0;
            Time.time = 0;
            Time.deltaTime = 0;
            m_bQuitRequested = false;
            Input.s_down.Clear();
            PlayerPrefs.Reload();
            EventSystem.current = null;
            isRunning = true;
            LoadSceneNow(0);
        }

        // One frame: returns false once the application has quit.
        public static bool Frame(float fDeltaSeconds)
        {
            if (!isRunning)
                return false;
            if (s_iSceneToLoad >= 0)
            {
                int iScene = s_iSceneToLoad;
                s_iSceneToLoad = -1;
                LoadSceneNow(iScene);
            }
            s_iFrame++;
            s_dTime += fDeltaSeconds;
            Time.time = (float)s_dTime;
            Time.deltaTime = fDeltaSeconds;

            foreach (AsyncOperation operation in s_pending.ToArray())
            {
                s_pending.Remove(operation);
                operation.Complete();
            }

            var behaviours = Behaviours();
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (behaviour.isActiveAndEnabled && !behaviour.m_bStarted)
                {
                    behaviour.m_bStarted = true;
                    Send(behaviour, "Start");
                }
            }
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (behaviour.isActiveAndEnabled && behaviour.m_bStarted)
                    Send(behaviour, "Update");
            }

            foreach (Coroutine coroutine in s_coroutines.ToArray())
            {
                if (!coroutine.m_bDone && Ready(coroutine))
                    Advance(coroutine);
            }
            s_coroutines.RemoveAll(c => c.m_bDone);
            Input.s_down.Clear();
            DestroyPending();

            if (m_bQuitRequested)
                Shutdown();
            return isRunning;
        }

        // Application quit: OnApplicationQuit, then every object is destroyed.
        public static void Shutdown()
        {
            if (!isRunning)
                return;
            foreach (MonoBehaviour behaviour in Behaviours())
                if (behaviour.isActiveAndEnabled)
                    Send(behaviour, "OnApplicationQuit");
            foreach (GameObject go in s_objects.ToArray())
                if (go.transform.parent == null)
                    DestroyNow(go);
            DestroyPending();
            s_objects.Clear();
            s_coroutines.Clear();
            s_pending.Clear();
            s_iSceneToLoad = -1;
            activeScene = -1;
            isRunning = false;
        }

        internal static void RequestScene(int iScene)
        {
            s_iSceneToLoad = iScene;
        }

        private static void LoadSceneNow(int iScene)
        {
            foreach (GameObject go in s_objects.ToArray())
                if (go.transform.parent == null && !go.m_bDontDestroyOnLoad && !go.m_bDestroyed)
                    DestroyNow(go);
            DestroyPending();
            activeScene = iScene;
            s_bLoading = true;
            s_loaded.Clear();
            try
            {
                // An index with no registered builder throws KeyNotFoundException here, after the
                // old scene's objects have already been destroyed, whereas Unity logs an error and
                // leaves the current scene loaded.
                s_scenes[iScene]();
            }
            finally
            {
                s_bLoading = false;
            }
            foreach (Component component in s_loaded.ToArray())
            {
                if (component is MonoBehaviour behaviour && behaviour.gameObject.activeInHierarchy && !behaviour.m_bDestroyed)
                    Wake(behaviour);
            }
            s_loaded.Clear();
        }

        internal static void Register(GameObject go)
        {
            s_objects.Add(go);
        }

        internal static IEnumerable<GameObject> SceneObjects()
        {
            return s_objects.ToArray();
        }

        private static List<MonoBehaviour> Behaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (GameObject go in s_objects.ToArray())
                foreach (Component component in go.m_components.ToArray())
                    if (component is MonoBehaviour behaviour && !behaviour.m_bDestroyed)
                        list.Add(behaviour);
            return list;
        }

        private static void Wake(MonoBehaviour behaviour)
        {
            if (!behaviour.m_bAwoken)
            {
                behaviour.m_bAwoken = true;
                Send(behaviour, "Awake");
            }
            if (behaviour.isActiveAndEnabled)
                Send(behaviour, "OnEnable");
        }

        internal static void Added(Component component)
        {
            if (!component.gameObject.m_bInScene)
                return;
            if (s_bLoading)
            {
                s_loaded.Add(component);
                return;
            }
            if (component is MonoBehaviour behaviour && component.gameObject.activeInHierarchy)
                Wake(behaviour);
        }

        internal static List<MonoBehaviour> ActiveBehaviours(GameObject go)
        {
            var found = new List<MonoBehaviour>();
            go.Collect(found, true, false);
            return found.FindAll(b => b.isActiveAndEnabled);
        }

        internal static void ActivationChanged(GameObject go, List<MonoBehaviour> before)
        {
            if (s_bLoading || !go.m_bInScene)
                return;
            var all = new List<MonoBehaviour>();
            go.Collect(all, true, false);
            foreach (MonoBehaviour behaviour in all)
            {
                if (before.Contains(behaviour) && !behaviour.isActiveAndEnabled)
                {
                    Send(behaviour, "OnDisable");
                    StopAll(behaviour);
                }
            }
            foreach (MonoBehaviour behaviour in all)
            {
                if (behaviour.m_bDestroyed || !behaviour.gameObject.activeInHierarchy || before.Contains(behaviour))
                    continue;
                if (!behaviour.m_bAwoken)
                {
                    behaviour.m_bAwoken = true;
                    Send(behaviour, "Awake");
                }
                if (behaviour.isActiveAndEnabled)
                    Send(behaviour, "OnEnable");
            }
        }

        internal static void EnabledChanged(Behaviour behaviour, bool bWasActive)
        {
            if (s_bLoading || !(behaviour is MonoBehaviour mono) || !behaviour.gameObject.m_bInScene)
                return;
            if (!bWasActive && mono.isActiveAndEnabled)
                Send(mono, "OnEnable");
            else if (bWasActive && !mono.isActiveAndEnabled)
                Send(mono, "OnDisable");
        }

        internal static void Destroy(Object obj)
        {
            if (!ReferenceEquals(obj, null) && !s_toDestroy.Contains(obj))
                s_toDestroy.Add(obj);
        }

        private static void DestroyPending()
        {
            while (s_toDestroy.Count > 0)
            {
                Object obj = s_toDestroy[0];
                s_toDestroy.RemoveAt(0);
                DestroyNow(obj);
            }
        }

        private static void DestroyNow(Object obj)
        {
            if (obj.m_bDestroyed)
                return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.m_children.ToArray())
                    DestroyNow(child.gameObject);
                foreach (Component component in go.m_components.ToArray())
                    DestroyNow(component);
                go.m_bDestroyed = true;
                go.transform.parent = null;
                s_objects.Remove(go);
            }
            else if (obj is Component component)
            {
                if (component is MonoBehaviour behaviour)
                {
                    if (behaviour.isActiveAndEnabled)
                        Send(behaviour, "OnDisable");
                    if (behaviour.m_bAwoken)
                        Send(behaviour, "OnDestroy");
                    StopAll(behaviour);
                }
                component.m_bDestroyed = true;
                if (!(component is Transform))
                    component.gameObject.m_components.Remove(component);
            }
            else
            {
                obj.m_bDestroyed = true;
            }
        }

        internal static void Pending(AsyncOperation operation)
        {
            s_pending.Add(operation);
        }

        private static void Send(MonoBehaviour behaviour, string sMessage)
        {
            Type type = behaviour.GetType();
            if (!s_methods.TryGetValue((type, sMessage), out MethodInfo method))
            {
                for (Type t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    method = t.GetMethod(sMessage, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                        null, Type.EmptyTypes, null);
                s_methods[(type, sMessage)] = method;
            }
            if (method == null)
                return;
            try
            {
                // A Start declared as IEnumerator is invoked here, but the enumerator it returns
                // is dropped, so its body never runs, whereas Unity runs such a Start as a
                // coroutine.
                method.Invoke(behaviour, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var coroutine = new Coroutine { m_owner = owner, m_routine = routine };
            coroutine.m_stack.Push(routine);
            s_coroutines.Add(coroutine);
            Advance(coroutine);
            return coroutine;
        }

        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine coroutine in s_coroutines)
                if (coroutine.m_owner == owner && coroutine.m_routine == routine)
                    coroutine.m_bDone = true;
        }

        private static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine coroutine in s_coroutines)
                if (ReferenceEquals(coroutine.m_owner, owner))
                    coroutine.m_bDone = true;
        }

        private static bool Ready(Coroutine coroutine)
        {
            switch (coroutine.m_wait)
            {
                case WaitForSeconds wait:
                    return s_iFrame > coroutine.m_iYieldFrame && Time.time >= coroutine.m_fResumeTime;
                case AsyncOperation operation:
                    return operation.isDone;
                case Coroutine other:
                    return other.m_bDone;
                default:
                    return s_iFrame > coroutine.m_iYieldFrame;
            }
        }

        private static void Advance(Coroutine coroutine)
        {
            while (true)
            {
                if (coroutine.m_stack.Count == 0)
                {
                    coroutine.m_bDone = true;
                    return;
                }
                IEnumerator top = coroutine.m_stack.Peek();
                bool bMoved;
                try
                {
                    bMoved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    coroutine.m_bDone = true;
                    return;
                }
                if (coroutine.m_bDone)
                    return;
                if (!bMoved)
                {
                    coroutine.m_stack.Pop();
                    continue;
                }
                if (top.Current is IEnumerator nested)
                {
                    coroutine.m_stack.Push(nested);
                    continue;
                }
                coroutine.m_wait = top.Current;
                coroutine.m_iYieldFrame = s_iFrame;
                if (top.Current is WaitForSeconds wait)
                    coroutine.m_fResumeTime = Time.time + wait.m_fSeconds;
                return;
            }
        }

        internal static GameObject Clone(GameObject source, Transform parent, Dictionary<object, object> map)
        {
            var copy = new GameObject(source.name, parent == null || parent.gameObject.m_bInScene);
            copy.tag = source.tag;
            copy.m_bActive = source.activeSelf;
            copy.transform.rotation = source.transform.rotation;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localScale = source.transform.localScale;
            ((RectTransform)copy.transform).sizeDelta = ((RectTransform)source.transform).sizeDelta;
            copy.transform.parent = parent;
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (Component component in source.m_components)
            {
                if (component is Transform)
                    continue;
                var clone = (Component)component.ShallowCopy();
                clone.gameObject = copy;
                if (clone is MonoBehaviour behaviour)
                {
                    behaviour.m_bAwoken = false;
                    behaviour.m_bStarted = false;
                }
                copy.m_components.Add(clone);
                map[component] = clone;
            }
            foreach (Transform child in source.transform.m_children)
                Clone(child.gameObject, copy.transform, map);
            return copy;
        }

        // Points the copies' references at the copies, gives them their own events, then wakes them.
        internal static void AfterClone(Dictionary<object, object> map)
        {
            var copies = new List<Component>();
            foreach (object value in map.Values)
                if (value is Component component && !(component is Transform))
                    copies.Add(component);
            foreach (Component copy in copies)
            {
                for (Type type = copy.GetType(); type != typeof(Object); type = type.BaseType)
                {
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        object value = field.GetValue(copy);
                        // Only a field's own value is looked up in the map, so references held
                        // inside arrays or lists still point at the source objects, whereas
                        // Unity's Instantiate also remaps references inside serialized
                        // collections.
                        if (value != null && map.TryGetValue(value, out object mapped))
                            field.SetValue(copy, mapped);
                        else if (value is Events.UnityEventBase)
                            field.SetValue(copy, Activator.CreateInstance(value.GetType()));
                    }
                }
            }
            foreach (Component copy in copies)
                Added(copy);
        }
    }
}
