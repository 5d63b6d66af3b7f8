// Stand-in for the Unity engine's player loop: messages, frames, coroutines and destroys, plus the
// stand-in's own driver for the host in example/ and for the tests (not a Unity member).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
    public static class Engine {
        static readonly List<GameObject> created = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> awaiting = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(Object target, float time)> destroys = new List<(Object, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static int holdAwake, frame;

        // ---- the driver ----

        /// Objects made inside build are scene objects; Awake follows, in creation order, when it returns.
        public static void LoadScene(Action build) {
            holdAwake++;
            try { build(); } finally { ReleaseAwake(); }
        }

        /// Marks an object and its children as an asset: it gets no messages.
        public static GameObject MakePrefab(GameObject root) {
            root.isAsset = true;
            foreach (Component c in root.components)
                if (c is MonoBehaviour mb) { behaviours.Remove(mb); awaiting.Remove(mb); }
            foreach (Transform child in root.transform.children) MakePrefab(child.gameObject);
            return root;
        }

        public static void RunFrames(int count) {
            for (int i = 0; i < count; i++) RunFrame();
        }

        public static void RunSeconds(float seconds) => RunFrames((int)Math.Round(seconds * 60));

        /// A tap on the object's collider: OnMouseDown, then one frame later OnMouseUp and OnMouseUpAsButton.
        public static void Click(GameObject target) {
            // The message goes straight to the object's running behaviours, with no ray cast.
            // OnMouseUpAsButton follows every time, whereas Unity sends it only when the pointer
            // is released over the same collider it pressed.
            SendAll(target, "OnMouseDown");
            RunFrame();
            SendAll(target, "OnMouseUp");
            SendAll(target, "OnMouseUpAsButton");
        }

        public static bool Handles(GameObject target, string message) =>
            target.components.Any(c => c is MonoBehaviour && Method(c.GetType(), message) != null);

        /// Holds a key down for one frame.
        public static void PressKey(KeyCode key) {
            Input.keysDown.Add(key);
            RunFrame();
        }

        /// A finger (and the mouse) drag: Began, moving frames, then Ended.
        public static void Drag(Vector2 from, Vector2 to, int movingFrames) {
            Point(from, TouchPhase.Began);
            for (int i = 1; i <= movingFrames; i++) Point(from + (to - from) * (i / (float)movingFrames), TouchPhase.Moved);
            Point(to, TouchPhase.Ended);
        }

        static void Point(Vector2 position, TouchPhase phase) {
            Input.touches = new[] { new Touch { position = position, phase = phase } };
            Input.mousePosition = position;
            Input.mouseDown = phase == TouchPhase.Began;
            Input.mouseUp = phase == TouchPhase.Ended;
            RunFrame();
        }

        /// Live objects (not assets, not destroyed) of a type, inactive ones included.
        public static List<T> FindAll<T>() where T : Object {
            var found = new List<T>();
            foreach (GameObject g in created)
                if (!g.destroyed && !g.isAsset) {
                    if (g is T asObject) found.Add(asObject);
                    foreach (Component c in g.components)
                        if (c is T asComponent) found.Add(asComponent);
                }
            return found;
        }

        /// The first live, active object of a type.
        public static T Find<T>() where T : Object =>
            FindAll<T>().FirstOrDefault(o => (o as GameObject ?? ((Component)(Object)o).gameObject).activeInHierarchy);

        public static GameObject Find(string name) => FindAll<GameObject>().FirstOrDefault(g => g.name == name);

        /// Ends everything, so that the next scene starts afresh.
        public static void Clear() {
            foreach (GameObject g in created) {
                g.destroyed = true;
                foreach (Component c in g.components) c.destroyed = true;
            }
            created.Clear(); behaviours.Clear(); awaiting.Clear(); coroutines.Clear(); destroys.Clear();
            holdAwake = frame = 0;
            Time.time = 0;
            Random.generator = new System.Random(1);
            Input.keysDown.Clear();
            Input.touches = new Touch[0];
            Input.mouseDown = Input.mouseUp = false;
            Input.acceleration = Vector3.zero;
        }

        // ---- one frame ----

        public static void RunFrame() {
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (Runs(mb) && mb.awoken && !mb.started) { mb.started = true; Send(mb, "Start"); }
            // FixedUpdate runs exactly once per frame here, just before Update. Unity instead runs
            // it on its own fixed timestep, so it may run zero or several times in a frame.
            foreach (string message in new[] { "FixedUpdate", "Update" })
                foreach (MonoBehaviour mb in behaviours.ToArray())
                    if (Runs(mb) && mb.started) Send(mb, message);
            foreach (Coroutine c in coroutines.ToArray())
                if (!c.done && frame >= c.resumeFrame && Time.time >= c.resumeTime - 1e-4f) {
                    c.request?.Wait();
                    Step(c);
                }
            coroutines.RemoveAll(c => c.done);
            foreach (var due in destroys.Where(d => d.time <= Time.time + 1e-4f).ToList()) {
                destroys.Remove(due);
                Destroy(due.target);
            }
            created.RemoveAll(g => g.destroyed);
            frame++;
            // Each frame advances the clock by exactly 1/60 second, a fixed 60 frames a second.
            // Unity's Time.time follows the real frame time instead.
            Time.time = frame / 60f;
            Input.keysDown.Clear();
            Input.touches = new Touch[0];
            Input.mouseDown = Input.mouseUp = false;
        }

        static bool Runs(MonoBehaviour mb) => !mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy;

        static MethodInfo Method(Type type, string name) {
            if (methods.TryGetValue((type, name), out MethodInfo found)) return found;
            for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                found = t.GetMethod(name, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                    null, Type.EmptyTypes, null);
            return methods[(type, name)] = found;
        }

        static void Send(MonoBehaviour mb, string message) {
            try {
                Method(mb.GetType(), message)?.Invoke(mb, null);
            } catch (TargetInvocationException e) {
                Report(e.InnerException);
            }
        }

        static void SendAll(GameObject target, string message) {
            foreach (Component c in target.components.ToArray())
                if (c is MonoBehaviour mb && Runs(mb)) Send(mb, message);
        }

        static void Report(Exception e) => Console.WriteLine(e);

        // ---- objects ----

        internal static void Register(GameObject g) => created.Add(g);

        internal static void ComponentAdded(Component c) {
            if (!(c is MonoBehaviour mb) || c.gameObject.isAsset) return;
            behaviours.Add(mb);
            if (holdAwake > 0) awaiting.Add(mb);
            else if (mb.gameObject.activeInHierarchy) Awake(mb);
        }

        static void Awake(MonoBehaviour mb) {
            if (mb.awoken || mb.destroyed) return;
            mb.awoken = true;
            Send(mb, "Awake");
        }

        static void ReleaseAwake() {
            if (--holdAwake > 0) return;
            MonoBehaviour[] ready = awaiting.ToArray();
            awaiting.Clear();
            foreach (MonoBehaviour mb in ready)
                if (mb.gameObject.activeInHierarchy) Awake(mb);
        }

        /// <summary>
        /// OnEnable is never sent, neither here nor after Awake. Unity sends OnEnable after Awake
        /// and whenever an object becomes active.
        /// </summary>
        internal static void ActiveChanged(GameObject g, bool wasActive) {
            if (wasActive == g.activeInHierarchy || g.isAsset) return;
            foreach (MonoBehaviour mb in BehavioursIn(g)) {
                if (wasActive) {
                    if (mb.awoken && mb.enabled) Send(mb, "OnDisable");
                    StopCoroutines(mb);
                } else if (holdAwake == 0) Awake(mb);
            }
        }

        static IEnumerable<MonoBehaviour> BehavioursIn(GameObject g) {
            foreach (Component c in g.components.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed) yield return mb;
            foreach (Transform child in g.transform.children.ToArray())
                if (child.gameObject.active)
                    foreach (MonoBehaviour mb in BehavioursIn(child.gameObject)) yield return mb;
        }

        internal static void ScheduleDestroy(Object target, float seconds) => destroys.Add((target, Time.time + seconds));

        static void Destroy(Object target) {
            if (target.destroyed) return;
            if (target is GameObject g) {
                g.transform.parent?.children.Remove(g.transform);
                Kill(g);
            } else if (target is Component c) {
                c.gameObject.components.Remove(c);
                Kill(c);
            } else target.destroyed = true;
        }

        static void Kill(GameObject g) {
            g.destroyed = true;
            foreach (Component c in g.components) Kill(c);
            foreach (Transform child in g.transform.children.ToArray()) Kill(child.gameObject);
        }

        /// <summary>
        /// Destroying a behaviour sends it neither OnDisable nor OnDestroy, unlike Unity, which
        /// sends both to a MonoBehaviour it destroys.
        /// </summary>
        static void Kill(Component c) {
            c.destroyed = true;
            if (c is MonoBehaviour mb) { behaviours.Remove(mb); StopCoroutines(mb); }
        }

        // A live deep copy; every field that refers into the copied hierarchy points at the copy.
        internal static T Copy<T>(T original, Vector3? position, Quaternion? rotation) where T : Object {
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            holdAwake++;
            GameObject copy = CloneTree(source, map);
            copy.name = source.name + "(Clone)";
            // Only public fields that are not readonly are carried over, unlike Unity's
            // Instantiate, which also copies private fields marked SerializeField. Only arrays of
            // Object are rebuilt, so lists and other arrays stay shared with the original, where
            // Unity would give the copy its own.
            foreach (KeyValuePair<Object, Object> pair in map.ToArray())
                if (pair.Key is Component from && !(from is Transform))
                    foreach (FieldInfo field in from.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                        if (!field.IsInitOnly) field.SetValue(pair.Value, MapValue(field.GetValue(from), map));
            copy.transform.position = position ?? source.transform.position;
            copy.transform.rotation = rotation ?? source.transform.rotation;
            ReleaseAwake();
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map) {
            var copy = new GameObject(source.name) { active = source.active };
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            foreach (Component c in source.components.ToArray())
                if (!(c is Transform)) map[c] = copy.AddComponent(c.GetType());
            foreach (Transform child in source.transform.children)
                CloneTree(child.gameObject, map).transform.SetParent(copy.transform, false);
            return copy;
        }

        static object MapValue(object value, Dictionary<Object, Object> map) {
            if (value is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
            if (value is Array array && typeof(Object).IsAssignableFrom(array.GetType().GetElementType())) {
                var copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++) copy.SetValue(MapValue(copy.GetValue(i), map), i);
                return copy;
            }
            return value;
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, System.Collections.IEnumerator routine) {
            var c = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner) {
            foreach (Coroutine c in coroutines)
                if (ReferenceEquals(c.owner, owner)) c.done = true;
        }

        static void Step(Coroutine c) {
            bool more;
            try { more = c.routine.MoveNext(); } catch (Exception e) { Report(e); more = false; }
            if (!more) { c.done = true; return; }
            object yielded = c.routine.Current;
            c.request = yielded as WWW;
            c.resumeFrame = frame + 1;
            c.resumeTime = yielded is WaitForSeconds wait ? Time.time + wait.seconds : 0;
        }
    }
}
