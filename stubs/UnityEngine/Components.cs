// Stand-in for Unity's built-in components and assets. There is no renderer, sound, animation or
// physics world here: each keeps the state the game sets (playing, triggers, parameters, colours)
// and does nothing else. Physics.Raycast finds nothing; trigger messages come from the host.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    public class AudioClip : Object
    {
    }

    public class TextAsset : Object
    {
        internal string m_text;

        public string text { get { return m_text; } }
    }

    public class Texture : Object
    {
        public int width;
        public int height;
    }

    public class Texture2D : Texture
    {
        Texture2D()
        {
        }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>Keeps the bytes; no image is decoded.</summary>
        public bool LoadImage(byte[] data)
        {
            // Width and height keep the values given to the constructor, while Unity's LoadImage
            // resizes the texture to match the decoded image.
            m_data = data;
            return data != null && data.Length > 0;
        }

        internal byte[] m_data;
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();

        public static Shader Find(string name)
        {
            Shader s;
            // A name not seen before gets a new empty shader, which is cached and returned,
            // whereas Unity's Shader.Find returns null for a shader it cannot find.
            if (!s_shaders.TryGetValue(name, out s))
            {
                s = new Shader();
                s.name = name;
                s_shaders[name] = s;
            }
            return s;
        }
    }

    public class Material : Object
    {
        public Shader shader;
        public Color color = Color.white;
        public Texture mainTexture;

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
            color = source.color;
            mainTexture = source.mainTexture;
            name = source.name;
        }
    }

    public class Renderer : Component
    {
        Material[] m_materials = new Material[] { new Material((Shader)null) };

        public bool enabled = true;

        public Material material
        {
            // Both material and sharedMaterial return the same first array element, so a change
            // through one renderer reaches every holder of that instance; Unity's material getter
            // first makes a copy owned by this renderer.
            get { return m_materials[0]; }
            set { m_materials[0] = value; }
        }

        public Material sharedMaterial
        {
            get { return m_materials[0]; }
            set { m_materials[0] = value; }
        }

        public Material[] materials
        {
            get { return m_materials; }
            set { m_materials = value; }
        }

        public Bounds bounds
        {
            // The box is centred on the transform's position and sized by its lossy scale,
            // whatever the mesh, whereas Unity uses the world box enclosing the actual mesh.
            get { return new Bounds(transform.position, transform.lossyScale); }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        public Bounds bounds
        {
            // This is the same position-and-lossy-scale box as Renderer.bounds, not the collider's
            // real shape as in Unity.
            get { return new Bounds(transform.position, transform.lossyScale); }
        }
    }

    public class BoxCollider : Collider
    {
    }

    public class Rigidbody : Component
    {
        public Vector3 position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Collider collider;

        public Transform transform
        {
            get { return collider == null ? null : collider.transform; }
        }
    }

    public struct LayerMask
    {
        public int value;

        public static implicit operator int(LayerMask mask)
        {
            return mask.value;
        }
    }

    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance, int layerMask)
        {
            hitInfo = new RaycastHit();
            return false;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance)
        {
            hitInfo = new RaycastHit();
            return false;
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool playOnAwake = true;
        public float dopplerLevel = 1f;
        public AudioRolloffMode rolloffMode;
        bool m_playing;

        public bool isPlaying { get { return m_playing; } }

        public void Play() { m_playing = true; }
        public void Stop() { m_playing = false; }
        public void Pause() { m_playing = false; }
    }

    public class RuntimeAnimatorController : Object
    {
    }

    public struct AnimatorStateInfo
    {
        internal string m_name;

        public bool IsName(string name)
        {
            return m_name == name;
        }
    }

    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController;
        public float speed = 1f;

        /// <summary>Not a Unity API: the triggers set so far, in order, and the parameters.</summary>
        public readonly List<string> Triggers = new List<string>();
        public readonly Dictionary<string, object> Parameters = new Dictionary<string, object>();
        string m_state = "";

        public void SetTrigger(string name) { Triggers.Add(name); }
        public void SetInteger(string name, int value) { Parameters[name] = value; }
        public void SetFloat(string name, float value) { Parameters[name] = value; }
        public void SetBool(string name, bool value) { Parameters[name] = value; }
        public void Play(string stateName) { m_state = stateName; }
        /// <summary>
        /// The layer is ignored here and in GetCurrentAnimatorStateInfo, so all layers share one
        /// state name, whereas Unity keeps a current state per layer.
        /// </summary>
        public void Play(string stateName, int layer) { m_state = stateName; }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer)
        {
            AnimatorStateInfo info = new AnimatorStateInfo();
            info.m_name = m_state;
            return info;
        }
    }

    public class ParticleSystem : Component
    {
        public struct Particle
        {
            public Vector3 position;
            public Vector3 axisOfRotation;
        }

        Particle[] m_particles = new Particle[0];
        bool m_playing;

        public bool enableEmission = true;
        public bool playOnAwake = true;

        public bool isPlaying { get { return m_playing; } }
        public int particleCount { get { return m_particles.Length; } }

        public void Play() { m_playing = true; }
        public void Play(bool withChildren) { m_playing = true; }
        public void Stop() { m_playing = false; }
        public void Stop(bool withChildren) { m_playing = false; }
        public void Clear() { m_particles = new Particle[0]; }

        public int GetParticles(Particle[] particles)
        {
            int n = Math.Min(particles.Length, m_particles.Length);
            Array.Copy(m_particles, particles, n);
            return n;
        }

        public void SetParticles(Particle[] particles, int size)
        {
            m_particles = new Particle[size];
            Array.Copy(particles, m_particles, size);
        }
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        public float fieldOfView = 60f;
        public Rect rect = new Rect(0f, 0f, 1f, 1f);

        /// <summary>The first enabled camera tagged MainCamera.</summary>
        public static Camera main
        {
            get { return GameObject.FindWithTag("MainCamera").GetComponent<Camera>(); }
        }

        /// <summary>A plain perspective view along the camera's forward axis.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float scale = Screen.height * 0.5f / (float)Math.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f);
            float z = Math.Abs(p.z) < 1e-5f ? 1e-5f : p.z;
            return new Vector3(Screen.width * 0.5f + p.x * scale / z, Screen.height * 0.5f + p.y * scale / z, p.z);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            float scale = Screen.height * 0.5f / (float)Math.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f);
            Vector3 dir = new Vector3((position.x - Screen.width * 0.5f) / scale, (position.y - Screen.height * 0.5f) / scale, 1f);
            return new Ray(transform.position, transform.rotation * dir);
        }
    }
}
