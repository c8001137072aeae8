// Stand-in for the Unity engine (not the engine): objects, game objects, components and the
// transform hierarchy, with the lifetime rules that the game's scripts rely on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideAndDontSave = 61 }
    public enum FindObjectsSortMode { None, InstanceID }
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }
    public enum Space { World, Self }

    public class Object
    {
        internal static int lastId;
        internal int id = ++lastId;
        internal bool destroyed;
        string objectName = "";
        public virtual string name { get => objectName; set => objectName = value; }
        public HideFlags hideFlags;
        static bool Dead(Object o) => o is null || o.destroyed;
        /// <summary>A destroyed object counts as null, as in the engine.</summary>
        public static implicit operator bool(Object o) => !Dead(o);
        public static bool operator ==(Object a, Object b) => Dead(a) ? Dead(b) : !Dead(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object u ? this == u : o is null && Dead(this);
        public override int GetHashCode() => id;
        public override string ToString() => name;

        public static void Destroy(Object obj, float t = 0) => Host.Destroy(obj, t);
        public static void DestroyImmediate(Object obj) => Host.DestroyNow(obj);
        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null, false, Vector3.zero, Quaternion.identity);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false, Vector3.zero, Quaternion.identity);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Instantiate(original, null, true, position, rotation);
        static T Instantiate<T>(T original, Transform parent, bool place, Vector3 position, Quaternion rotation) where T : Object
        {
            var source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null) throw new ArgumentException("Instantiate needs a GameObject or a Component");
            var copy = source.Clone(parent);
            if (parent == null) copy.name = source.name + "(Clone)";
            if (place) copy.transform.SetPositionAndRotation(position, rotation);
            Host.Wake(copy);
            if (original is GameObject) return copy as T;
            return copy.components[source.components.IndexOf((Component)(Object)original)] as T;
        }
        public static T[] FindObjectsByType<T>() where T : Object => Host.Live<T>().ToArray();
        public static T[] FindObjectsByType<T>(FindObjectsSortMode mode) where T : Object => Host.Live<T>().ToArray();
        public static T FindAnyObjectByType<T>() where T : Object => Host.Live<T>().FirstOrDefault();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        bool active = true;
        public int layer;
        public Transform transform { get; }
        public GameObject gameObject => this;
        public SceneManagement.Scene scene { get; internal set; }
        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name; scene = ActiveScene.current;
            transform = new Transform(); Attach(transform);
        }
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value)
        {
            if (active == value) return;
            bool was = activeInHierarchy; active = value;
            if (was != activeInHierarchy) Host.ActivityChanged(this, !was);
        }
        void Attach(Component c) { c.gameObject = this; components.Add(c); Host.Register(c); }
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent need in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(need.type) == null) AddComponent(need.type);
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            if (c is MonoBehaviour behaviour) Host.Awaken(behaviour);
            return c;
        }
        public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent) { var c = t.gameObject.GetComponent<T>(); if (c != null) return c; }
            return default;
        }
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
        /// <summary>This object's components, then its active children's, depth first.</summary>
        public T[] GetComponentsInChildren<T>() { var list = new List<T>(); Collect(list); return list.ToArray(); }
        void Collect<T>(List<T> list)
        {
            list.AddRange(GetComponents<T>());
            foreach (var child in transform.children) if (child.gameObject.activeSelf && !child.destroyed) child.gameObject.Collect(list);
        }
        public static GameObject Find(string name) => Host.Live<Transform>().FirstOrDefault(t => t.name == name && t.gameObject.activeInHierarchy)?.gameObject;
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var g = new GameObject(type.ToString());
            g.AddComponent<MeshFilter>().sharedMesh = Mesh.Primitive(type);
            g.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
            if (type == PrimitiveType.Cube) g.AddComponent<BoxCollider>();
            else if (type == PrimitiveType.Sphere) g.AddComponent<SphereCollider>();
            else if (type == PrimitiveType.Capsule || type == PrimitiveType.Cylinder) g.AddComponent<CapsuleCollider>();
            else g.AddComponent<MeshCollider>().sharedMesh = g.GetComponent<MeshFilter>().sharedMesh;
            return g;
        }
        /// <summary>A copy of this hierarchy; each component is a field-by-field copy.</summary>
        internal GameObject Clone(Transform parent)
        {
            var copy = new GameObject(name) { layer = layer, active = active };
            copy.transform.SetParent(parent, false);
            copy.transform.localPosition = transform.localPosition; copy.transform.localRotation = transform.localRotation; copy.transform.localScale = transform.localScale;
            foreach (var c in components.Where(c => !(c is Transform) && !c.destroyed))
            {
                var twin = c.Copy(); twin.gameObject = copy; copy.components.Add(twin); Host.Register(twin);
            }
            foreach (var child in transform.children.ToArray()) child.gameObject.Clone(copy.transform);
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
        internal Component Copy() { var c = (Component)MemberwiseClone(); c.id = ++lastId; c.destroyed = false; c.Copied(); return c; }
        internal virtual void Copied() { }
    }

    public class Behaviour : Component
    {
        bool on = true;
        public bool enabled
        {
            get => on;
            set { if (on == value) return; on = value; if (this is MonoBehaviour m) Host.EnabledChanged(m, value); }
        }
        public bool isActiveAndEnabled => on && !destroyed && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;
        internal int order;
        internal override void Copied() { awoken = started = false; }
        /// <summary>Calls the named method of this script after the given scaled time.</summary>
        public void Invoke(string methodName, float time) => Host.Later(this, methodName, time);
        public Coroutine StartCoroutine(IEnumerator routine) => Host.Start(this, routine);
    }

    public class ScriptableObject : Object { }

    public sealed class Transform : Component, IEnumerable
    {
        internal static int epoch;
        Vector3 localPos, localScl = Vector3.one;
        Quaternion localRot = Quaternion.identity;
        Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        int cachedEpoch = -1; Matrix4x4 toWorld, toLocal;
        internal Transform() { }
        static void Changed() => epoch++;

        public Vector3 localPosition { get => localPos; set { localPos = value; Changed(); } }
        public Quaternion localRotation { get => localRot; set { localRot = value; Changed(); } }
        public Vector3 localScale { get => localScl; set { localScl = value; Changed(); } }
        public Vector3 position
        {
            get => parentTransform == null ? localPos : parentTransform.localToWorldMatrix.MultiplyPoint(localPos);
            set => localPosition = parentTransform == null ? value : parentTransform.worldToLocalMatrix.MultiplyPoint(value);
        }
        public Quaternion rotation
        {
            get => parentTransform == null ? localRot : parentTransform.rotation * localRot;
            set => localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }
        public Vector3 lossyScale => parentTransform == null ? localScl : Vector3.Scale(parentTransform.lossyScale, localScl);
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;
        public Transform parent { get => parentTransform; set => SetParent(value, true); }
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        internal Matrix4x4 localToWorldMatrix { get { Refresh(); return toWorld; } }
        internal Matrix4x4 worldToLocalMatrix { get { Refresh(); return toLocal; } }
        void Refresh()
        {
            if (cachedEpoch == epoch) return;
            var local = Matrix4x4.TRS(localPos, localRot, localScl);
            toWorld = parentTransform == null ? local : parentTransform.localToWorldMatrix * local;
            toLocal = toWorld.inverse; cachedEpoch = epoch;
        }

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            if (newParent == this) return;
            Vector3 p = position, s = lossyScale; Quaternion r = rotation;
            bool was = gameObject.activeInHierarchy;
            parentTransform?.children.Remove(this);
            parentTransform = newParent == null ? null : newParent;
            parentTransform?.children.Add(this);
            Changed();
            if (worldPositionStays)
            {
                rotation = r; position = p;
                var ps = parentTransform == null ? Vector3.one : parentTransform.lossyScale;
                localScale = new Vector3(s.x / ps.x, s.y / ps.y, s.z / ps.z);
            }
            if (was != gameObject.activeInHierarchy) Host.ActivityChanged(gameObject, !was);
        }
        internal void Detach() { parentTransform?.children.Remove(this); parentTransform = null; Changed(); }
        /// <summary>A direct child by name, or a path of names separated by '/'.</summary>
        public Transform Find(string path)
        {
            var at = this;
            foreach (var part in path.Split('/'))
            {
                at = at.children.FirstOrDefault(c => !c.destroyed && c.name == part);
                if (at == null) return null;
            }
            return at;
        }
        public bool IsChildOf(Transform other) { for (var t = this; t != null; t = t.parentTransform) if (t == other) return true; return false; }
        public Vector3 TransformPoint(Vector3 p) => localToWorldMatrix.MultiplyPoint(p);
        public Vector3 InverseTransformPoint(Vector3 p) => worldToLocalMatrix.MultiplyPoint(p);
        public void Rotate(float x, float y, float z) => localRotation = localRot * Quaternion.Euler(x, y, z);
        public void Rotate(Vector3 axis, float angle, Space space = Space.Self)
        {
            if (space == Space.World) rotation = Quaternion.AngleAxis(angle, axis) * rotation;
            else localRotation = localRot * Quaternion.AngleAxis(angle, axis);
        }
        public void SetPositionAndRotation(Vector3 p, Quaternion r) { rotation = r; position = p; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute { public readonly Type type; public RequireComponent(Type type) { this.type = type; } }
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DefaultExecutionOrder : Attribute { public readonly int order; public DefaultExecutionOrder(int order) { this.order = order; } }
    public enum RuntimeInitializeLoadType { AfterSceneLoad, BeforeSceneLoad }
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public readonly RuntimeInitializeLoadType loadType;
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType = RuntimeInitializeLoadType.AfterSceneLoad) { this.loadType = loadType; }
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class FormerlySerializedAsAttribute : Attribute { public FormerlySerializedAsAttribute(string oldName) { } }
}

namespace UnityEngine.UIElements
{
    /// <summary>A style sheet asset; the stand-in keeps none of its rules.</summary>
    public class StyleSheet : ScriptableObject { }
}
