// Stand-in for Unity's engine (UnityEngine): Object, GameObject, Component, Behaviour, MonoBehaviour, Transform, coroutine yields.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Base of every engine object; a destroyed one compares equal to null, as in Unity.</summary>
    public class Object
    {
        internal bool destroyed;
        string _name = "";

        public virtual string name { get { return _name; } set { _name = value; } }

        internal static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object o) { return o is Object x ? this == x : o == null && IsNull(this); }
        public override int GetHashCode() { return base.GetHashCode(); }

        public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }
        /// <summary>
        /// The allowDestroyingAssets flag is never read, so a prefab or bundle asset is destroyed
        /// just like a scene object, whereas Unity refuses to destroy an asset unless the flag is
        /// true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (!IsNull(obj)) obj.DestroyObject();
        }
        internal virtual void DestroyObject() { destroyed = true; }

        /// <summary>First live component of that type on a scene object, or null.</summary>
        public static Object FindObjectOfType(Type type)
        {
            foreach (GameObject go in EngineHost.Objects)
                foreach (Component c in go.components)
                    if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        /// <summary>Clones a GameObject with its children and components (the project instantiates prefabs only).</summary>
        public static Object Instantiate(Object original)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            // Only a GameObject passes this cast; a Component throws InvalidCastException here,
            // whereas Unity clones that component's whole GameObject and returns the copied
            // component.
            return GameObject.CloneTree((GameObject)original);
        }
        internal object ShallowCopy() { return MemberwiseClone(); }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true, isAsset;
        readonly Transform _transform;

        public GameObject(string name)
        {
            this.name = name;
            _transform = new Transform { go = this, awoken = true };
            components.Add(_transform);
            EngineHost.allObjects.Add(this);
        }

        public Transform transform { get { return _transform; } }
        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy
        {
            get { return active && (ReferenceEquals(_transform.parent, null) || _transform.parent.gameObject.activeInHierarchy); }
        }
        /// <summary>True for objects of the scene, false for prefabs/bundle assets and destroyed ones.</summary>
        internal bool inScene { get { return !destroyed && !_transform.root.gameObject.isAsset; } }

        public void SetActive(bool value)
        {
            active = value;
            // Deactivating only clears the flag and calls nothing on the object's behaviours,
            // whereas Unity sends OnDisable to them.
            if (value) EngineHost.AwakeTree(this);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            if (type == typeof(ParticleSystem) && GetComponent<Renderer>() == null) AddComponent<ParticleSystemRenderer>();
            Component c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            components.Add(c);
            EngineHost.InitSerializedFields(c);
            if (inScene && activeInHierarchy) EngineHost.Awake(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components) if (!c.destroyed && c is T t) return t;
            return default(T);
        }
        public Component GetComponent(Type type)
        {
            foreach (Component c in components) if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public GUITexture guiTexture { get { return GetComponent<GUITexture>(); } }
        public GUIText guiText { get { return GetComponent<GUIText>(); } }

        public void SendMessage(string methodName, object value = null) { EngineHost.SendMessage(this, methodName, value); }

        /// <summary>Active scene object by name; a name with '/' is a path whose last parts must match the hierarchy.</summary>
        public static GameObject Find(string name)
        {
            string[] parts = name.Trim('/').Split('/');
            foreach (GameObject go in EngineHost.Objects)
            {
                if (!go.activeInHierarchy || go.name != parts[parts.Length - 1]) continue;
                Transform t = go.transform;
                bool match = true;
                for (int i = parts.Length - 2; i >= 0 && match; i--)
                {
                    t = t.parent;
                    match = !ReferenceEquals(t, null) && t.name == parts[i];
                }
                if (match && name.StartsWith("/") && !ReferenceEquals(t.parent, null)) match = false;
                if (match) return go;
            }
            return null;
        }

        internal override void DestroyObject()
        {
            foreach (Transform child in _transform.children.ToArray()) child.gameObject.DestroyObject();
            foreach (Component c in components) c.destroyed = true;
            if (!ReferenceEquals(_transform.parent, null)) _transform.parent.children.RemoveAll(t => ReferenceEquals(t, _transform));
            destroyed = true;
            EngineHost.allObjects.RemoveAll(o => ReferenceEquals(o, this));
        }

        /// <summary>Instantiate: copies the tree, components shallowly, then points copied references at the copies.</summary>
        internal static GameObject CloneTree(GameObject original)
        {
            var map = new Dictionary<Object, Object>();
            GameObject clone = CloneNode(original, null, map);
            clone.name = original.name + "(Clone)";
            clone.transform.localPosition = original.transform.position;
            clone.transform.localRotation = original.transform.rotation;
            foreach (Object copy in map.Values)
                if (copy is Component c && !(c is Transform)) EngineHost.RepointFields(c, map);
            EngineHost.AwakeTree(clone);
            return clone;
        }
        static GameObject CloneNode(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            var dst = new GameObject(src.name) { active = src.active };
            map[src] = dst;
            map[src.transform] = dst.transform;
            if (parent != null) dst.transform.SetParent(parent, false);
            dst.transform.localPosition = src.transform.localPosition;
            dst.transform.localRotation = src.transform.localRotation;
            dst.transform.localScale = src.transform.localScale;
            foreach (Component c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                // MemberwiseClone shares any list or array field between the original and the
                // clone, and it copies non-serialized fields as well, whereas Unity gives the
                // clone its own copy of serialized collections and leaves non-serialized fields at
                // their defaults.
                var copy = (Component)c.ShallowCopy();
                copy.go = dst;
                copy.awoken = copy.started = false;
                dst.components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in src.transform.children) CloneNode(child.gameObject, dst.transform, map);
            return dst;
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        internal bool awoken, started;

        public GameObject gameObject { get { return go; } }
        public Transform transform { get { return go?.transform; } }
        public override string name
        {
            get { return ReferenceEquals(go, null) ? base.name : go.name; }
            set { if (ReferenceEquals(go, null)) base.name = value; else go.name = value; }
        }
        public T GetComponent<T>() { return ReferenceEquals(go, null) ? default(T) : go.GetComponent<T>(); }
        public AudioSource audio { get { return GetComponent<AudioSource>(); } }
        public GUITexture guiTexture { get { return GetComponent<GUITexture>(); } }
        public Renderer renderer { get { return GetComponent<Renderer>(); } }

        public void SendMessage(string methodName, object value = null) { go.SendMessage(methodName, value); }

        internal override void DestroyObject()
        {
            destroyed = true;
            go?.components.RemoveAll(c => ReferenceEquals(c, this));
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// Setting enabled only stores the flag and calls no OnEnable or OnDisable, unlike Unity.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>Runs the routine up to its first yield now; the frame step resumes it.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (ReferenceEquals(go, null) || !go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return EngineHost.StartCoroutine(this, routine);
        }
        public static void print(object message) { Debug.Log(message); }
    }

    public class Transform : Component, IEnumerable
    {
        Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        /// <summary>Setting the parent keeps the world position, rotation and scale, as in Unity.</summary>
        public Transform parent { get { return _parent; } set { SetParent(value, true); } }
        public void SetParent(Transform value, bool worldPositionStays)
        {
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            if (!ReferenceEquals(_parent, null)) _parent.children.RemoveAll(t => ReferenceEquals(t, this));
            _parent = value;
            if (!ReferenceEquals(value, null)) value.children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = ReferenceEquals(value, null) ? Vector3.one : value.lossyScale;
                localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            if (go.inScene) EngineHost.AwakeTree(go);
        }
        static float Div(float a, float b) { return b == 0 ? a : a / b; }

        public Transform root { get { return ReferenceEquals(_parent, null) ? this : _parent.root; } }
        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

        public Vector3 position
        {
            get { return ReferenceEquals(_parent, null) ? localPosition : _parent.TransformPoint(localPosition); }
            set { localPosition = ReferenceEquals(_parent, null) ? value : _parent.InverseTransformPoint(value); }
        }
        public Quaternion rotation
        {
            get { return ReferenceEquals(_parent, null) ? localRotation : _parent.rotation * localRotation; }
            set { localRotation = ReferenceEquals(_parent, null) ? value : Quaternion.Inverse(_parent.rotation) * value; }
        }
        public Vector3 lossyScale
        {
            get { return ReferenceEquals(_parent, null) ? localScale : Vector3.Scale(_parent.lossyScale, localScale); }
        }
        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 local = localRotation * Vector3.Scale(localScale, p) + localPosition;
            return ReferenceEquals(_parent, null) ? local : _parent.TransformPoint(local);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (!ReferenceEquals(_parent, null)) p = _parent.InverseTransformPoint(p);
            Vector3 q = Quaternion.Inverse(localRotation) * (p - localPosition);
            return new Vector3(Div(q.x, localScale.x), Div(q.y, localScale.y), Div(q.z, localScale.z));
        }

        /// <summary>Child (active or not) by name, or by a "a/b/c" path below this transform.</summary>
        public Transform Find(string name)
        {
            Transform t = this;
            foreach (string part in name.Split('/'))
            {
                Transform next = null;
                foreach (Transform c in t.children) if (c.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        internal override void DestroyObject() { Debug.LogError("Destroying the transform component is not allowed."); }
    }

    public sealed class Coroutine
    {
        internal IEnumerator routine;
        internal MonoBehaviour owner;
        internal bool done;
        internal int resumeFrame;
        internal double resumeTime;
        internal object waitFor;
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>
    /// Empty here: there is no isDone, progress or completed event, unlike Unity's AsyncOperation.
    /// </summary>
    public class AsyncOperation { }
}
