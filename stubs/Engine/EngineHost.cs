// Stand-in for the Unity player's own loop (no Unity member): frame step, messages, coroutines, and what the host sets and reads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal static readonly List<GameObject> allObjects = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<string, bool>> pendingLevels = new List<KeyValuePair<string, bool>>();
        static readonly List<string> pendingClicks = new List<string>();
        internal static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>();
        internal static readonly Dictionary<string, Type> javaClasses = new Dictionary<string, Type>();
        static readonly Dictionary<string, MethodInfo> methodCache = new Dictionary<string, MethodInfo>();
        internal static double time;
        internal static int frameCount;

        /// <summary>Live GameObjects of the scene (not prefabs or bundle assets).</summary>
        public static IEnumerable<GameObject> Objects { get { return allObjects.Where(o => o.inScene).ToList(); } }
        /// <summary>What the GUI draw calls of the last frame drew: "Label: text", "Button: text", "TextField: text", "Window: title".</summary>
        public static readonly List<string> GuiRecord = new List<string>();
        /// <summary>Name of the last level loaded through Application.LoadLevel/LoadLevelAdditive (applied at the frame's end).</summary>
        public static string RequestedLevel { get; private set; }
        /// <summary>Raised when a requested level is loaded (name, additive), after the old scene was destroyed: the host builds it.</summary>
        public static event Action<string, bool> LevelRequested;
        /// <summary>Set by Application.Quit.</summary>
        public static bool QuitRequested { get; internal set; }
        /// <summary>URLs passed to Application.OpenURL.</summary>
        public static readonly List<string> OpenedUrls = new List<string>();
        /// <summary>Calls of Handheld.Vibrate.</summary>
        public static int Vibrations { get; internal set; }
        /// <summary>Paths passed to Handheld.PlayFullScreenMovie.</summary>
        public static readonly List<string> PlayedMovies = new List<string>();
        /// <summary>Debug.Log/LogError lines, prefixed "Log: ", "Error: ".</summary>
        public static readonly List<string> LogLines = new List<string>();
        /// <summary>Whether Debug output is also written to Console.Error.</summary>
        public static bool EchoLog = true;
        /// <summary>Application.persistentDataPath (created when read).</summary>
        public static string PersistentDataPath = Path.Combine(Path.GetTempPath(), "unity-standin", "persistent");

        /// <summary>Runs one frame: Start, FixedUpdate, Update, coroutines, OnGUI; then applies requested level loads.</summary>
        public static void Step()
        {
            ApplyPendingLevels();
            frameCount++;
            time += Time.deltaTime;
            List<MonoBehaviour> all = Behaviours();
            foreach (MonoBehaviour b in all)
                if (Runnable(b) && !b.started) { b.started = true; Call(b, "Start"); }
            foreach (MonoBehaviour b in all) if (Runnable(b) && b.started) Call(b, "FixedUpdate");
            foreach (MonoBehaviour b in all) if (Runnable(b) && b.started) Call(b, "Update");
            AdvanceCoroutines();
            GuiRecord.Clear();
            foreach (MonoBehaviour b in all) if (Runnable(b) && b.started) Call(b, "OnGUI");
            ApplyPendingLevels();
        }

        /// <summary>Runs n frames.</summary>
        public static void Frames(int n) { for (int i = 0; i < n; i++) Step(); }

        /// <summary>Queues a press of the IMGUI button with that label: GUI.Button returns true the next time it draws it.</summary>
        public static void Click(string label) { pendingClicks.Add(label); }

        /// <summary>Registers an object that Resources.Load(path) returns; a GameObject becomes a prefab (leaves the scene).</summary>
        public static void RegisterResource(string path, Object obj)
        {
            resources[path] = obj;
            if (obj is GameObject go) go.isAsset = true;
        }

        /// <summary>Registers the stand-in of a Java class: AndroidJavaClass/AndroidJavaObject of that name call its members by reflection.</summary>
        internal static void RegisterJavaClass(string javaClassName, Type type) { javaClasses[javaClassName] = type; }

        /// <summary>Destroys every object and clears coroutines, resources, levels, records, time and the PlayerPrefs cache (Java classes stay).</summary>
        public static void Reset()
        {
            foreach (GameObject go in allObjects.ToArray()) go.DestroyObject();
            allObjects.Clear();
            coroutines.Clear();
            resources.Clear();
            Resources.cache.Clear();
            pendingLevels.Clear();
            pendingClicks.Clear();
            GuiRecord.Clear();
            OpenedUrls.Clear();
            PlayedMovies.Clear();
            LogLines.Clear();
            RequestedLevel = null;
            QuitRequested = false;
            Vibrations = 0;
            time = 0;
            frameCount = 0;
            GUI.backgroundColor = Color.white;
            PlayerPrefs.Unload();
        }

        internal static void RequestLevel(string name, bool additive) { pendingLevels.Add(new KeyValuePair<string, bool>(name, additive)); }

        static void ApplyPendingLevels()
        {
            while (pendingLevels.Count > 0)
            {
                KeyValuePair<string, bool> level = pendingLevels[0];
                pendingLevels.RemoveAt(0);
                if (!level.Value)
                    foreach (GameObject go in allObjects.ToArray())
                        if (go.inScene && ReferenceEquals(go.transform.parent, null)) go.DestroyObject();
                RequestedLevel = level.Key;
                LevelRequested?.Invoke(level.Key, level.Value);
            }
        }

        internal static bool TakeClick(string label)
        {
            int i = pendingClicks.IndexOf(label);
            if (i < 0) return false;
            pendingClicks.RemoveAt(i);
            return true;
        }

        static List<MonoBehaviour> Behaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (GameObject go in allObjects.ToArray())
                if (go.inScene) list.AddRange(go.components.OfType<MonoBehaviour>());
            return list;
        }

        static bool Runnable(MonoBehaviour b)
        {
            if (b.destroyed || !b.enabled || ReferenceEquals(b.go, null) || !b.go.inScene || !b.go.activeInHierarchy) return false;
            if (!b.awoken) Awake(b);
            return true;
        }

        internal static void Awake(Component c)
        {
            if (c.awoken) return;
            c.awoken = true;
            if (c is MonoBehaviour b) Call(b, "Awake");
        }

        /// <summary>Calls Awake on the not yet awoken components of an active scene object and its active children.</summary>
        internal static void AwakeTree(GameObject go)
        {
            if (!go.inScene || !go.activeInHierarchy) return;
            foreach (Component c in go.components.ToArray()) if (!c.destroyed) Awake(c);
            foreach (Transform child in go.transform.children.ToArray()) AwakeTree(child.gameObject);
        }

        /// <summary>Unity serialises public string, GUIStyle and array fields, so a scene's script never sees them null.</summary>
        internal static void InitSerializedFields(Component c)
        {
            foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                if (f.IsInitOnly || f.GetValue(c) != null) continue;
                if (f.FieldType == typeof(string)) f.SetValue(c, "");
                else if (f.FieldType == typeof(GUIStyle)) f.SetValue(c, new GUIStyle());
                else if (f.FieldType.IsArray) f.SetValue(c, Array.CreateInstance(f.FieldType.GetElementType(), 0));
            }
        }

        /// <summary>After Instantiate: references to the original tree go to the copies; lists, arrays and styles are copied.</summary>
        internal static void RepointFields(Component c, Dictionary<Object, Object> map)
        {
            for (Type t = c.GetType(); t != typeof(Component); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object v = f.GetValue(c);
                    if (v is Object o && map.TryGetValue(o, out Object copy)) f.SetValue(c, copy);
                    else if (v is GUIStyle s) f.SetValue(c, new GUIStyle(s));
                    else if (v is Array a)
                    {
                        var arr = (Array)a.Clone();
                        for (int i = 0; i < arr.Length; i++)
                            if (arr.GetValue(i) is Object e && map.TryGetValue(e, out Object ec)) arr.SetValue(ec, i);
                        f.SetValue(c, arr);
                    }
                    else if (v is IList list && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
                    {
                        var copyList = (IList)Activator.CreateInstance(v.GetType());
                        foreach (object e in list) copyList.Add(e is Object eo && map.TryGetValue(eo, out Object ec) ? ec : e);
                        f.SetValue(c, copyList);
                    }
                }
        }

        /// <summary>Instance method (public or private, this class or a base below MonoBehaviour) with that name and parameter count.</summary>
        internal static MethodInfo FindMethod(Type type, string name, int paramCount)
        {
            string key = type.FullName + ":" + name + ":" + paramCount;
            if (methodCache.TryGetValue(key, out MethodInfo cached)) return cached;
            MethodInfo found = null;
            for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == paramCount && !m.IsGenericMethod);
            methodCache[key] = found;
            return found;
        }

        static void Call(MonoBehaviour b, string method)
        {
            MethodInfo m = FindMethod(b.GetType(), method, 0);
            if (m != null) Invoke(b, m, null);
        }

        static void Invoke(Component target, MethodInfo m, object[] args)
        {
            try
            {
                object r = m.Invoke(target, args);
                if (r is IEnumerator routine && target is MonoBehaviour b) b.StartCoroutine(routine);
            }
            catch (TargetInvocationException e) { Debug.LogError(e.InnerException ?? e); }
        }

        /// <summary>Calls the method on every script of the object: with a value, a 1-parameter method (value converted) or else a 0-parameter one.</summary>
        internal static void SendMessage(GameObject go, string methodName, object value)
        {
            bool received = false;
            foreach (Component c in go.components.ToArray())
            {
                if (c.destroyed || !(c is MonoBehaviour)) continue;
                Type t = c.GetType();
                MethodInfo m = value != null
                    ? FindMethod(t, methodName, 1) ?? FindMethod(t, methodName, 0)
                    : FindMethod(t, methodName, 0) ?? FindMethod(t, methodName, 1);
                if (m == null) continue;
                received = true;
                object[] args = null;
                if (m.GetParameters().Length == 1)
                {
                    try { args = new[] { ConvertArg(value, m.GetParameters()[0].ParameterType) }; }
                    catch (Exception e)
                    {
                        Debug.LogError("Failed to call function " + methodName + " of class " + t.Name + ": " + e.Message);
                        continue;
                    }
                }
                Invoke(c, m, args);
            }
            if (!received) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        static object ConvertArg(object value, Type type)
        {
            if (value == null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value)) return value;
            if (value is string s)
            {
                if (type == typeof(GameObject)) return GameObject.Find(s);
                if (type == typeof(bool)) return s == "1" || (s != "0" && bool.Parse(s));
                if (type.IsEnum) return Enum.Parse(type, s, true);
            }
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { routine = routine, owner = owner };
            coroutines.Add(co);
            Resume(co);
            return co;
        }

        static void Resume(Coroutine co)
        {
            object y;
            try
            {
                if (!co.routine.MoveNext()) { co.done = true; return; }
                y = co.routine.Current;
            }
            catch (Exception e) { co.done = true; Debug.LogError(e); return; }
            co.resumeFrame = frameCount + 1;
            co.resumeTime = 0;
            co.waitFor = null;
            if (y is WaitForSeconds w) co.resumeTime = time + w.seconds;
            else if (y is IEnumerator nested) co.waitFor = StartCoroutine(co.owner, nested);
            else if (y is Coroutine || y is WWW) co.waitFor = y;
        }

        static bool Ready(Coroutine co)
        {
            if (frameCount < co.resumeFrame || time + 1e-6 < co.resumeTime) return false;
            if (co.waitFor is Coroutine c) return c.done;
            if (co.waitFor is WWW www) return www.isDone;
            return true;
        }

        static void AdvanceCoroutines()
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.done) continue;
                GameObject go = co.owner.go;
                if (co.owner.destroyed || ReferenceEquals(go, null) || !go.inScene || !go.activeInHierarchy) { co.done = true; continue; }
                if (Ready(co)) Resume(co);
            }
            coroutines.RemoveAll(c => c.done);
        }
    }
}
