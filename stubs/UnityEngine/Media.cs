// Stand-in for Unity's cameras, audio and renderers: they hold their values (no picture, no sound);
// an AudioSource that plays a clip prints it.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;

        public static Camera main
        {
            get
            {
                foreach (Camera c in Object.FindObjectsOfType<Camera>())
                    if (c.enabled && c.gameObject.tag == "MainCamera") return c;
                return null;
            }
        }
    }

    public class AudioListener : Behaviour
    {
        public static float volume = 1f;
        public static bool pause;
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public float volume = 1f;
        public float pitch = 1f;
        public float spatialBlend;
        public void Play()
        {
            if (clip != null) Engine.Log("sound: " + clip.name);
        }
    }

    public class Material
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        public Color GetColor(string name) { Color c; return colors.TryGetValue(name, out c) ? c : new Color(0, 0, 0, 0); }
        public void SetColor(string name, Color value) { colors[name] = value; }
    }

    public class Renderer : Component
    {
        /// <summary>
        /// A plain shared field in this stub; Unity's Renderer.material instead copies the material
        /// for this renderer on first access.
        /// </summary>
        public Material material = new Material();
    }
}
