// Stand-in for the Unity engine: Object, GameObject, Component, Behaviour, MonoBehaviour and
// Transform, with the members that the game's scripts call. It draws nothing.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
    public class Object {
        string objectName = "";
        internal bool destroyed;

        public virtual string name { get => objectName; set => objectName = value; }

        // A destroyed object equals null, as in Unity.
        public static bool operator ==(Object a, Object b) {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => base.GetHashCode();

        public static T Instantiate<T>(T original) where T : Object => Engine.Copy(original, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            Engine.Copy(original, position, rotation);
        public static void Destroy(Object obj) => Destroy(obj, 0);
        public static void Destroy(Object obj, float seconds) {
            if (!(obj is null)) Engine.ScheduleDestroy(obj, seconds);
        }
        public static T FindObjectOfType<T>() where T : Object => Engine.Find<T>();
    }

    public sealed class GameObject : Object {
        internal readonly List<Component> components = new List<Component>();
        internal bool isAsset, active = true;

        public GameObject(string name) {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            Engine.Register(this);
        }

        public Transform transform { get; }
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value) {
            if (active == value) return;
            bool wasActive = activeInHierarchy;
            active = value;
            Engine.ActiveChanged(this, wasActive);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        internal Component AddComponent(Type type) {
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            components.Add(component);
            Engine.ComponentAdded(component);
            return component;
        }

        public T GetComponent<T>() {
            foreach (Component c in components)
                if (c is T found) return found;
            return default;
        }

        // The object itself first, then its children depth first, inactive ones included.
        public T GetComponentInChildren<T>() {
            // Unity's GetComponentInChildren, called without includeInactive, skips components on
            // inactive objects; this one returns them.
            T found = GetComponent<T>();
            if (found != null) return found;
            foreach (Transform child in transform.children) {
                found = child.gameObject.GetComponentInChildren<T>();
                if (found != null) return found;
            }
            return default;
        }
    }

    public class Component : Object {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
    }

    public class Behaviour : Component {
        /// <summary>
        /// This is a plain field, so turning a behaviour off or on sends no OnDisable or OnEnable,
        /// unlike Unity, whose enabled property sends them. The engine here only checks it before
        /// each message.
        /// </summary>
        public bool enabled = true;
    }

    public class Coroutine {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal bool done;
        internal int resumeFrame;
        internal float resumeTime;
        internal WWW request;
    }

    public class MonoBehaviour : Behaviour {
        internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
        public void StopAllCoroutines() => Engine.StopCoroutines(this);
        public static void print(object message) => Debug.Log(message);
    }

    public class Transform : Component {
        Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent { get => parentTransform; set => SetParent(value); }
        public Transform GetChild(int index) => children[index];

        public Vector3 lossyScale => parent is null ? localScale : Vector3.Scale(parent.lossyScale, localScale);
        public Vector3 up => rotation * Vector3.up;

        public Vector3 position {
            get => parent is null ? localPosition : parent.position + parent.rotation * Vector3.Scale(parent.lossyScale, localPosition);
            set => localPosition = parent is null ? value
                : Vector3.Unscale(Quaternion.Inverse(parent.rotation) * (value - parent.position), parent.lossyScale);
        }

        public Quaternion rotation {
            get => parent is null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent is null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public void SetParent(Transform newParent) => SetParent(newParent, true);

        public void SetParent(Transform newParent, bool worldPositionStays) {
            Vector3 worldPosition = position, worldScale = lossyScale;
            Quaternion worldRotation = rotation;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays) {
                position = worldPosition;
                rotation = worldRotation;
                localScale = newParent is null ? worldScale : Vector3.Unscale(worldScale, newParent.lossyScale);
            }
        }

        public void Rotate(Vector3 eulers) => localRotation = localRotation * Quaternion.Euler(eulers);
    }
}
