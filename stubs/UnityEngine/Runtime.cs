// Stand-in for UnityEngine (Unity engine): time, logging, input, resources, camera, coroutine waits, media and state-only components, attributes.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary>
        /// Both are fixed at 1/60 s, unlike Unity, whose default fixed step is 0.02 s and whose
        /// deltaTime follows the real frame time.
        /// </summary>
        public static float fixedDeltaTime => 1f / 60f;
        public static float deltaTime => fixedDeltaTime;
    }

    public static class Debug
    {
        static void Write(string text)
        {
            Console.Out.WriteLine(text);
            Console.Out.Flush();
        }

        public static void Log(object message) => Write(message?.ToString() ?? "Null");
        public static void LogWarning(object message) => Write("Warning: " + (message?.ToString() ?? "Null"));
        public static void LogError(object message) => Write("Error: " + (message?.ToString() ?? "Null"));
    }

    public enum KeyCode
    {
        Return = 13,
        Space = 32
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        static readonly HashSet<string> buttons = new HashSet<string>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static Vector3 mousePosition { get; set; }

        public static void SetKey(KeyCode key, bool down)
        {
            if (down)
            {
                keys.Add(key);
            }
            else
            {
                keys.Remove(key);
            }
        }

        public static void SetButton(string name, bool down)
        {
            if (down)
            {
                buttons.Add(name);
            }
            else
            {
                buttons.Remove(name);
            }
        }

        public static void SetAxis(string name, float value) => axes[name] = value;

        public static bool GetKey(KeyCode key) => keys.Contains(key);
        public static bool GetButton(string buttonName) => buttons.Contains(buttonName);
        public static float GetAxisRaw(string axisName) => axes.TryGetValue(axisName, out float v) ? v : 0f;

        internal static void Clear()
        {
            keys.Clear();
            buttons.Clear();
            axes.Clear();
            mousePosition = Vector3.zero;
        }
    }

    public static class Resources
    {
        internal static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static void Register(string path, Object asset) => assets[path] = asset;

        public static T Load<T>(string path) where T : Object => assets.TryGetValue(path, out Object o) ? o as T : null;
    }

    public class Camera : Behaviour
    {
        const float orthographicSize = 5f;

        /// <summary>
        /// Returns the first enabled camera, unlike Unity, which takes the first enabled camera
        /// tagged MainCamera.
        /// </summary>
        public static Camera main
        {
            get
            {
                foreach (Camera c in Engine.Find<Camera>(false))
                {
                    if (c.enabled)
                    {
                        return c;
                    }
                }
                return null;
            }
        }

        // A fixed 1920x1080 screen seen by an orthographic camera centred on its position.
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float unitsPerPixel = 2f * orthographicSize / 1080f;
            Vector3 c = transform.position;
            // z is passed through as world z, unlike Unity, where z is the distance in front of
            // the camera.
            return new Vector3(c.x + (position.x - 960f) * unitsPerPixel, c.y + (position.y - 540f) * unitsPerPixel, position.z);
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal object wait;
        internal Coroutine waiter;
        internal int resumeFrame;
        internal double until;
        internal bool done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class WaitForSecondsRealtime
    {
        internal readonly float seconds;

        public WaitForSecondsRealtime(float time) => seconds = time;
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }

    public class AudioClip : Object
    {
        int samples;
        int frequency = 44100;

        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, frequency = frequency };
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float spatialBlend;
        bool playing;
        double startedAt;

        /// <summary>
        /// With no clip, the source counts as playing once Play is called, unlike Unity, which
        /// plays nothing without a clip.
        /// </summary>
        public bool isPlaying => playing && (clip == null || Engine.time < startedAt + clip.length - 1e-6);

        public void Play()
        {
            playing = true;
            startedAt = Engine.time;
        }
    }

    public class ParticleSystem : Component
    {
        bool playing;

        public bool isPlaying => playing;

        public void Play() => playing = true;

        public void Stop() => playing = false;
    }

    public class Animator : Behaviour
    {
        /// <summary>
        /// Parameters are dropped, unlike Unity, which stores them on the animator.
        /// </summary>
        public void SetTrigger(string name)
        {
        }

        public void SetBool(string name, bool value)
        {
        }
    }

    public class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set => m_Enabled = value;
        }
    }

    public class SpriteRenderer : Renderer
    {
    }

    public class Canvas : Behaviour
    {
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
            new Sprite { texture = texture, name = texture != null ? texture.name : "" };
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip)
        {
        }
    }
}
