// Stand-in for the Unity engine: blank placeholders for art, text and sound, and the attributes
// and yield instructions that the scripts use. Nothing is drawn or played.
using System;
using System.Collections.Generic;

namespace UnityEngine {
    public class HideInInspectorAttribute : Attribute { }

    public class WaitForSeconds {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class Mesh : Object {
        public Mesh(string name) { this.name = name; }
    }

    public class Material : Object {
        public Vector2 textureOffset;
        public Material(string name) { this.name = name; }
        public void SetTextureOffset(string property, Vector2 offset) { textureOffset = offset; }
    }

    public class MeshFilter : Component { public Mesh mesh; }
    public class Renderer : Component { public Material material; }
    public class TextMesh : Component { public string text = ""; }

    public class BoxCollider : Component {
        public Vector3 center, size = Vector3.one;
    }

    // Records the state last played and the trigger last set, so a view can show them.
    public class Animator : Behaviour {
        public float speed = 1;
        public string state = "", trigger = "";
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();

        public void Play(string stateName) { state = stateName; }
        public void Play(string stateName, int layer, float normalizedTime) { state = stateName; }
        public void SetTrigger(string name) { trigger = name; }
        public void SetBool(string name, bool value) { bools[name] = value; }
    }

    public class AudioSource : Behaviour {
        public bool mute;
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
    }
}
