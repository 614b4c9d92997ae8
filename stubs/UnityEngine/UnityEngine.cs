// Stand-in for the Unity engine (UnityEngine): only the members that src/ calls, plus the player loop that the
// host drives. It holds state and runs the life cycle, coroutines and scene loading; it renders nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;

namespace UnityEngine
{
    public class Object
    {
        internal bool m_bDestroyed;
        public virtual string name { get; set; }

        public static bool operator ==(Object a, Object b)
        {
            bool bANull = ReferenceEquals(a, null) || a.m_bDestroyed;
            bool bBNull = ReferenceEquals(b, null) || b.m_bDestroyed;
            if (bANull || bBNull)
                return bANull && bBNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return other is Object o ? this == o : other == null && m_bDestroyed;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        internal object ShallowCopy()
        {
            return MemberwiseClone();
        }

        public static void Destroy(Object obj)
        {
            PlayerLoop.Destroy(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            while (go != null && go.transform.parent != null)
                go = go.transform.parent.gameObject;
            if (go != null)
                go.m_bDontDestroyOnLoad = true;
        }

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            var found = new List<T>();
            foreach (GameObject go in PlayerLoop.SceneObjects())
            {
                if (!includeInactive && !go.activeInHierarchy)
                    continue;
                if (go is T t)
                    found.Add(t);
                foreach (Component component in go.m_components)
                    if (component is T c && !component.m_bDestroyed)
                        found.Add(c);
            }
            return found.ToArray();
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component).gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject copy = PlayerLoop.Clone(source, parent, map);
            PlayerLoop.AfterClone(map);
            return (T)map[original];
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class TextAreaAttribute : Attribute
    {
        public TextAreaAttribute(int minLines, int maxLines)
        {
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_bDontDestroyOnLoad;
        internal bool m_bInScene;
        internal bool m_bActive = true;

        public string tag = "Untagged";
        public Transform transform { get; private set; }

        public GameObject(string sName) : this(sName, true)
        {
        }

        internal GameObject(string sName, bool bInScene)
        {
            name = sName;
            m_bInScene = bInScene;
            // A new GameObject gets a RectTransform here. Unity gives it a plain Transform and
            // adds a RectTransform only for UI objects.
            transform = new RectTransform();
            transform.gameObject = this;
            m_components.Add(transform);
            if (bInScene)
                PlayerLoop.Register(this);
        }

        // A prefab: a GameObject held outside the scene, for Instantiate to copy.
        public static GameObject CreatePrefab(string sName)
        {
            return new GameObject(sName, false);
        }

        public bool activeSelf { get { return m_bActive; } }

        public bool activeInHierarchy
        {
            get { return m_bActive && !m_bDestroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool bValue)
        {
            if (m_bActive == bValue)
                return;
            var before = PlayerLoop.ActiveBehaviours(this);
            m_bActive = bValue;
            PlayerLoop.ActivationChanged(this, before);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            var component = (Component)Activator.CreateInstance(componentType);
            component.gameObject = this;
            m_components.Add(component);
            PlayerLoop.Added(component);
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component component in m_components)
                if (component is T found && !component.m_bDestroyed)
                    return found;
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component component in m_components)
                if (type.IsInstanceOfType(component) && !component.m_bDestroyed)
                    return component;
            return null;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(found, includeInactive, true);
            return found.Count > 0 ? found[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            var found = new List<T>();
            Collect(found, false, false);
            return found.ToArray();
        }

        /// <summary>
        /// Checks the object's own components even when the object itself is inactive. Unity's
        /// GetComponentInChildren and GetComponentsInChildren skip an inactive object unless
        /// includeInactive is true.
        /// </summary>
        internal void Collect<T>(List<T> found, bool bIncludeInactive, bool bFirstOnly)
        {
            foreach (Component component in m_components)
            {
                if (component is T t && !component.m_bDestroyed)
                {
                    found.Add(t);
                    if (bFirstOnly)
                        return;
                }
            }
            foreach (Transform child in transform.m_children)
            {
                if (bIncludeInactive || child.gameObject.activeSelf)
                    child.gameObject.Collect(found, bIncludeInactive, bFirstOnly);
                if (bFirstOnly && found.Count > 0)
                    return;
            }
        }

        public static GameObject Find(string sName)
        {
            // Matches only the whole name. Unity's Find also accepts a path such as
            // "Parent/Child".
            foreach (GameObject go in PlayerLoop.SceneObjects())
                if (go.name == sName && go.activeInHierarchy)
                    return go;
            return null;
        }

        public static GameObject[] FindGameObjectsWithTag(string sTag)
        {
            var found = new List<GameObject>();
            // A tag that no object carries gives an empty array in this stub. Unity throws when
            // the tag is not defined in the tag list.
            foreach (GameObject go in PlayerLoop.SceneObjects())
                if (go.tag == sTag && go.activeInHierarchy)
                    found.Add(go);
            return found.ToArray();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public string tag { get { return gameObject.tag; } }

        public override string name
        {
            get { return gameObject?.name; }
            set { gameObject.name = value; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public Component GetComponent(Type type)
        {
            return gameObject.GetComponent(type);
        }

        public T GetComponentInChildren<T>()
        {
            return gameObject.GetComponentInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return gameObject.GetComponentsInChildren<T>();
        }
    }

    public class Behaviour : Component
    {
        private bool m_bEnabled = true;

        public bool enabled
        {
            get { return m_bEnabled; }
            set
            {
                if (m_bEnabled == value)
                    return;
                bool bWasActive = isActiveAndEnabled;
                m_bEnabled = value;
                PlayerLoop.EnabledChanged(this, bWasActive);
            }
        }

        public bool isActiveAndEnabled
        {
            get { return m_bEnabled && !m_bDestroyed && gameObject != null && gameObject.m_bInScene && gameObject.activeInHierarchy; }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_bAwoken;
        internal bool m_bStarted;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return PlayerLoop.StartCoroutine(this, routine);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            PlayerLoop.StopCoroutine(this, routine);
        }
    }

    public class Transform : Component
    {
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();

        public Quaternion rotation;
        public Vector3 localPosition;
        public Vector3 localScale = new Vector3(1f, 1f, 1f);

        public Transform parent
        {
            get { return m_parent; }
            set
            {
                // Only moves the transform between the child lists; no position is touched.
                // Unity's parent setter keeps the world position by changing the local one.
                m_parent?.m_children.Remove(this);
                m_parent = value;
                m_parent?.m_children.Add(this);
            }
        }

        public int childCount { get { return m_children.Count; } }

        public Transform GetChild(int index)
        {
            return m_children[index];
        }

        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            // Adds the angles to the stored Euler angles. Unity composes the rotation as a
            // quaternion in local space, so results differ once more than one axis turns.
            rotation = Quaternion.Euler(rotation.eulerAngles.x + xAngle, rotation.eulerAngles.y + yAngle, rotation.eulerAngles.z + zAngle);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour m_owner;
        internal IEnumerator m_routine;
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal object m_wait;
        internal float m_fResumeTime;
        internal int m_iYieldFrame;
        internal bool m_bDone;
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_fSeconds;

        public WaitForSeconds(float fSeconds)
        {
            m_fSeconds = fSeconds;
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        private Action<AsyncOperation> m_completed;
        internal bool m_bDone;

        public virtual bool isDone { get { return m_bDone; } }

        public event Action<AsyncOperation> completed
        {
            add
            {
                if (isDone)
                    value(this);
                else
                    m_completed += value;
            }
            remove { m_completed -= value; }
        }

        internal void Complete()
        {
            m_bDone = true;
            m_completed?.Invoke(this);
            m_completed = null;
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public class ScriptableObject : Object
    {
    }

    public static class Resources
    {
        // A resource is a JSON file Resources/<path>.json beside the program, read into the asked type.
        public static ResourceRequest LoadAsync(string path, Type systemTypeInstance)
        {
            var request = new ResourceRequest();
            string sFile = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json");
            if (File.Exists(sFile))
                request.asset = (Object)JsonConvert.DeserializeObject(File.ReadAllText(sFile), systemTypeInstance);
            PlayerLoop.Pending(request);
            return request;
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    public static class Debug
    {
        private static readonly object s_lock = new object();

        public static void Log(object message)
        {
            Write(message, LogType.Log);
        }

        public static void LogError(object message)
        {
            Write(message, LogType.Error);
        }

        public static void LogException(Exception exception)
        {
            Write(exception, LogType.Exception);
        }

        private static void Write(object message, LogType type)
        {
            string sText = message?.ToString() ?? "Null";
            lock (s_lock)
            {
                Console.WriteLine(sText);
                try
                {
                    File.AppendAllText(Path.Combine(Application.persistentDataPath, "Player.log"), sText + Environment.NewLine);
                }
                catch (IOException)
                {
                }
            }
            // Listeners get an empty stack trace here. Unity passes a real one for errors and
            // exceptions.
            Application.Report(sText, type);
        }
    }

    public enum RuntimePlatform
    {
        OSXPlayer = 1,
        WindowsPlayer = 2,
        LinuxPlayer = 13
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;

        // Set by the host as the player settings do; not Unity's setter.
        public static string version { get; set; } = "1.0.0";

        // Answered from the machine's network interfaces unless the host sets it.
        private static NetworkReachability? s_reachability;
        public static NetworkReachability internetReachability
        {
            get
            {
                if (s_reachability.HasValue)
                    return s_reachability.Value;
                return System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable()
                    ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;
            }
            set { s_reachability = value; }
        }

        public static string persistentDataPath
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify).Replace("Roaming", "LocalLow/"),
                    "QualeLin/Apogee Intelligent Dashboard");
            }
        }

        public static string dataPath { get { return AppContext.BaseDirectory; } }
        public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }

        public static RuntimePlatform platform
        {
            get
            {
                if (OperatingSystem.IsWindows())
                    return RuntimePlatform.WindowsPlayer;
                return OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
            }
        }

        public static void Quit()
        {
            // Only records the request. Unity ends the player.
            PlayerLoop.m_bQuitRequested = true;
        }

        internal static void Report(string sText, LogType type)
        {
            logMessageReceived?.Invoke(sText, "", type);
        }
    }

    public enum DeviceType
    {
        Unknown,
        Handheld,
        Console,
        Desktop
    }

    public static class SystemInfo
    {
        public static string deviceName { get { return Environment.MachineName; } }
        public static DeviceType deviceType { get { return DeviceType.Desktop; } }
        /// <summary>
        /// Gives the process architecture, for example X64. Unity gives the processor's model name.
        /// </summary>
        public static string processorType { get { return System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString(); } }
        public static int processorCount { get { return Environment.ProcessorCount; } }
        /// <summary>
        /// The frequency, graphics values and audio support are fixed here. Unity reports the
        /// machine's real hardware.
        /// </summary>
        public static int processorFrequency { get { return 0; } }
        public static string graphicsDeviceName { get { return "Null Device"; } }
        public static string graphicsDeviceVendor { get { return "none"; } }
        public static int graphicsMemorySize { get { return 0; } }
        public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
        public static bool supportsAudio { get { return false; } }
    }

    public static class PlayerPrefs
    {
        private static Dictionary<string, int> s_values;

        private static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        private static Dictionary<string, int> Values
        {
            get
            {
                if (s_values == null)
                    s_values = File.Exists(FilePath)
                        ? JsonConvert.DeserializeObject<Dictionary<string, int>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, int>();
                return s_values;
            }
        }

        public static bool HasKey(string key)
        {
            return Values.ContainsKey(key);
        }

        public static int GetInt(string key)
        {
            return Values.TryGetValue(key, out int iValue) ? iValue : 0;
        }

        public static void SetInt(string key, int value)
        {
            Values[key] = value;
            // Writes the whole file on every SetInt. Unity keeps changes in memory until Save or
            // quitting, and stores them in its own per-platform store rather than a JSON file.
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values));
        }

        internal static void Reload()
        {
            s_values = null;
        }
    }

    public enum KeyCode
    {
        Tab = 9,
        LeftControl = 306,
        LeftAlt = 308
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key)
        {
            return s_down.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            // Stays true for as long as the key is in the set, just like GetKey. Unity's
            // GetKeyDown is true only in the frame the key went down.
            return s_down.Contains(key);
        }

        // Host side: the key goes down for the next frame.
        public static void PressKey(KeyCode key)
        {
            s_down.Add(key);
        }
    }

    public static class JsonUtility
    {
        public static string ToJson(object obj)
        {
            // Newtonsoft also writes public properties and dictionaries. Unity's JsonUtility
            // writes only serializable fields, so the two can give different JSON for the same
            // object.
            return JsonConvert.SerializeObject(obj);
        }
    }

    public class Texture : Object
    {
        public int width { get; internal set; }
        public int height { get; internal set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int iWidth, int iHeight)
        {
            width = iWidth;
            height = iHeight;
        }
    }

    public static class ImageConversion
    {
        // Reads a PNG's size from its IHDR chunk; the pixels are not kept.
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            // Only a PNG passes this check, so JPG data returns false. Unity's LoadImage accepts
            // both PNG and JPG.
            byte[] signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
            if (data == null || data.Length < 24)
                return false;
            for (int i = 0; i < signature.Length; i++)
                if (data[i] != signature[i])
                    return false;
            tex.width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            tex.height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            return true;
        }
    }

    public class Sprite : Object
    {
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
    }

    public class Animator : Behaviour
    {
        /// <summary>
        /// Does nothing. Unity's Play switches the Animator to the named state.
        /// </summary>
        public void Play(string stateName)
        {
        }
    }

    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float fX, float fY)
        {
            x = fX;
            y = fY;
        }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float fX, float fY, float fZ)
        {
            x = fX;
            y = fY;
            z = fZ;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
        public static Vector3 operator *(float d, Vector3 a) { return a * d; }
        public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }

        public static float Dot(Vector3 a, Vector3 b)
        {
            return a.x * b.x + a.y * b.y + a.z * b.z;
        }

        public static Vector3 Cross(Vector3 a, Vector3 b)
        {
            return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        }

        public static float Magnitude(Vector3 vector)
        {
            return (float)Math.Sqrt(Dot(vector, vector));
        }

        public static Vector3 Normalize(Vector3 value)
        {
            float fMagnitude = Magnitude(value);
            return fMagnitude > 1E-05f ? value / fMagnitude : new Vector3(0, 0, 0);
        }
    }

    // Holds the Euler angles it was made from; nothing here turns it.
    public struct Quaternion
    {
        public Vector3 eulerAngles;

        public static Quaternion Euler(float x, float y, float z)
        {
            return new Quaternion { eulerAngles = new Vector3(x, y, z) };
        }
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float fR, float fG, float fB, float fA)
        {
            r = fR;
            g = fG;
            b = fB;
            a = fA;
        }
    }

    public struct Color32
    {
        public byte r;
        public byte g;
        public byte b;
        public byte a;

        public Color32(byte bR, byte bG, byte bB, byte bA)
        {
            r = bR;
            g = bG;
            b = bB;
            a = bA;
        }

        public static implicit operator Color(Color32 c)
        {
            return new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
        }
    }

    public static class Mathf
    {
        public static float Sin(float f) { return (float)Math.Sin(f); }
        public static float Abs(float f) { return Math.Abs(f); }
        public static float Round(float f) { return (float)Math.Round(f); }

        public static float Lerp(float a, float b, float t)
        {
            t = Math.Clamp(t, 0f, 1f);
            return a + (b - a) * t;
        }

        public static float PingPong(float t, float length)
        {
            // For negative t, % keeps the sign. For example, t = -1 with length 2 gives -1 here.
            // Unity wraps t into [0, 2·length) first, which gives 1.
            float fCycle = t % (length * 2f);
            return length - Math.Abs(fCycle - length);
        }
    }
}
