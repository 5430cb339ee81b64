// Plain stand-in of the Unity engine (not Unity): renderers, colliders, text, camera, audio and assets.
// Text rule: a MeshRenderer beside a TextMesh measures its text. Each character of the longest line is
// fontSize / 200 units wide and each line fontSize / 100 units high, times the transform's localScale.
// A BoxCollider's bounds are its size times localScale. Like the engine, an inactive renderer and a
// disabled collider have empty bounds.
using System.Linq;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    }

    public struct Bounds
    {
        public Vector3 size;
        public Bounds(Vector3 size) { this.size = size; }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public class Texture : Object { }

    public class Texture2D : Texture { }

    public class Material : Object
    {
        public Color color = new Color(1, 1, 1, 1);
        public Texture mainTexture;
    }

    public class TextAsset : Object
    {
        public string text { get; private set; }
        public TextAsset(string text) { this.text = text; }
    }

    public class AudioClip : Object { }

    public class Renderer : Component
    {
        public Material material { get; set; } = new Material();
    }

    public class MeshRenderer : Renderer
    {
        public Bounds bounds
        {
            get
            {
                TextMesh tm = GetComponent<TextMesh>();
                if (tm == null || !gameObject.activeInHierarchy) return new Bounds();
                string[] lines = tm.text.Split('\n');
                Vector3 scale = transform.localScale;
                return new Bounds(new Vector3(lines.Max(l => l.Length) * tm.fontSize / 200f * scale.x,
                    lines.Length * tm.fontSize / 100f * scale.y, 0));
            }
        }
    }

    public class Collider : Component
    {
        public bool enabled = true;
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = new Vector3(1, 1, 1);

        public Bounds bounds
        {
            get
            {
                Vector3 scale = transform.localScale;
                return enabled ? new Bounds(new Vector3(size.x * scale.x, size.y * scale.y, size.z * scale.z)) : new Bounds();
            }
        }
    }

    public class TextMesh : Component
    {
        public string text = string.Empty;
        public int fontSize;
    }

    public enum CameraClearFlags { Skybox = 1, Nothing = 4 }

    public class Camera : Component
    {
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
    }

    public class AudioSource : Component
    {
        public AudioClip clip;
        public float volume = 1;
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
    }
}
