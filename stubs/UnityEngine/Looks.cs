// Stand-in of the Unity engine (not the engine itself): renderers, materials, meshes, lines, lights,
// cameras, animators, particles, audio and terrain. Nothing is drawn or heard; each holds the state
// the scripts give it so their decisions can be read back.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Texture : Object { }
    public class Texture2D : Texture { public Texture2D(int width, int height) { } }
    public class RenderTexture : Texture { public RenderTexture(int width, int height, int depth) { } }

    public class Material : Object
    {
        Dictionary<string, Color> colors = new Dictionary<string, Color>();
        Dictionary<string, float> floats = new Dictionary<string, float>();
        HashSet<string> keywords = new HashSet<string>();

        public Material(string name) { this.name = name; }

        public Color color { get { return colors.TryGetValue("_Color", out Color c) ? c : Color.white; } set { SetColor("_Color", value); } }
        public void SetColor(string property, Color value) => colors[property] = value;
        public void SetFloat(string property, float value) => floats[property] = value;
        public float GetFloat(string property) => floats.TryGetValue(property, out float f) ? f : 0f;
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);
    }

    public class Mesh : Object
    {
        Vector3[] verts = new Vector3[0];
        public Bounds bounds;
        internal int vertexCount => verts.Length;

        public Vector3[] vertices
        {
            get { return (Vector3[])verts.Clone(); }
            set { verts = (Vector3[])value.Clone(); }
        }

        public void RecalculateBounds()
        {
            if (verts.Length == 0) { bounds = new Bounds(); return; }
            bounds = new Bounds(verts[0], Vector3.zero);
            foreach (Vector3 v in verts) bounds.Encapsulate(v);
        }

        /// <summary>
        /// Does nothing here, since this stub keeps no normals or triangles; Unity recomputes
        /// normals from the mesh's triangles.
        /// </summary>
        public void RecalculateNormals() { }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        Mesh instance;

        // As the engine does, the first use of mesh gives this filter its own copy.
        public Mesh mesh
        {
            get
            {
                if (instance == null && sharedMesh != null)
                {
                    instance = new Mesh { name = sharedMesh.name + " Instance", vertices = sharedMesh.vertices };
                    instance.RecalculateBounds();
                }
                return instance;
            }
            set { instance = value; }
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material material;
        /// <summary>
        /// Built from the transform with fixed arguments and never from a mesh, unlike Unity, where
        /// a renderer's bounds enclose what it draws.
        /// </summary>
        public Bounds bounds => Collider.Box(transform, Vector3.zero, Vector3.one);
    }

    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[2];
        public float startWidth = 1f;
        public float endWidth = 1f;
        public AnimationCurve widthCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 1f));

        public int positionCount
        {
            get { return points.Length; }
            set { Array.Resize(ref points, value); }
        }
        public void SetPosition(int index, Vector3 position) => points[index] = position;
        public Vector3 GetPosition(int index) => points[index];
    }

    public class Light : Behaviour
    {
        public float intensity = 1f;
    }

    public class Camera : Behaviour
    {
        public RenderTexture targetTexture;
    }

    [Serializable]
    public class AnimatorTransition
    {
        public string parameter;
        public string state;
        public float length;
    }

    public struct AnimatorStateInfo
    {
        internal string stateName;
        public float length;
        public float normalizedTime;
        public bool IsName(string name) => stateName == name;
    }

    // With no controller asset, the scene gives each bool the state it leads to when set true.
    public class Animator : Behaviour
    {
        public List<AnimatorTransition> transitions = new List<AnimatorTransition>();
        Dictionary<string, bool> bools = new Dictionary<string, bool>();
        string state = "Entry";
        float stateLength;
        double stateStart;

        public void SetBool(string name, bool value)
        {
            bools[name] = value;
            AnimatorTransition to = transitions.FirstOrDefault(t => t.parameter == name);
            if (value && to != null && to.state != state)
            {
                state = to.state;
                stateLength = to.length;
                stateStart = World.time;
            }
        }

        public bool GetBool(string name) => bools.TryGetValue(name, out bool b) && b;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo
        {
            stateName = state,
            length = stateLength,
            normalizedTime = stateLength > 0f ? (float)(World.time - stateStart) / stateLength : 0f
        };
    }

    public class Animation : Behaviour
    {
        public bool isPlaying { get; private set; }
        /// <summary>
        /// Always returns true here; Unity's Play returns false when there is no default clip to
        /// play.
        /// </summary>
        public bool Play() => isPlaying = true;
    }

    public class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    public class AudioSource : Behaviour
    {
        internal static List<AudioClip> playedAtPoint = new List<AudioClip>();

        public AudioClip clip;
        public float pitch = 1f;
        public float volume = 1f;
        public bool loop;
        public bool playOnAwake = true;
        public float minDistance = 1f;
        public float spatialBlend;
        public float dopplerLevel = 1f;
        bool playing;
        double started;

        // A clip that is not looping ends after its length.
        public bool isPlaying => playing && clip != null && (loop || World.time - started < clip.length);

        public void Play()
        {
            playing = clip != null;
            started = World.time;
        }

        public void Stop() => playing = false;

        /// <summary>
        /// Only records the clip. Unity creates a temporary object with an AudioSource at the
        /// position, plays the clip and then destroys the object.
        /// </summary>
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) => playedAtPoint.Add(clip);

        internal override void Activated() { if (playOnAwake && enabled) Play(); }
        internal override void Deactivated() => Stop();
    }

    public struct ParticleCollisionEvent
    {
        public Vector3 intersection;
        public Vector3 normal;
        public Vector3 velocity;
    }

    public static class ParticlePhysicsExtensions
    {
        // The events the host gave for this system and object.
        public static int GetCollisionEvents(this ParticleSystem ps, GameObject go, List<ParticleCollisionEvent> collisionEvents)
        {
            collisionEvents.Clear();
            if (ps.collisions.TryGetValue(go, out List<ParticleCollisionEvent> given)) collisionEvents.AddRange(given);
            return collisionEvents.Count;
        }
    }

    public struct MinMaxGradient
    {
        public Color color;
        public MinMaxGradient(Color color) { this.color = color; }
        public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
    }

    public class ParticleSystem : Component
    {
        public struct Particle
        {
            public Vector3 position;
        }

        public struct MainModule
        {
            internal ParticleSystem system;
            public MinMaxGradient startColor { get { return system.startColor; } set { system.startColor = value; } }
        }

        public struct ShapeModule
        {
            internal ParticleSystem system;
            public Mesh mesh { get { return system.shapeMesh; } set { system.shapeMesh = value; } }
        }

        internal MinMaxGradient startColor = new MinMaxGradient(Color.white);
        internal Mesh shapeMesh;
        internal Dictionary<GameObject, List<ParticleCollisionEvent>> collisions = new Dictionary<GameObject, List<ParticleCollisionEvent>>();
        List<Particle> particles = new List<Particle>();
        bool playing;

        public MainModule main => new MainModule { system = this };
        public ShapeModule shape => new ShapeModule { system = this };
        public bool isPlaying => playing;
        public bool isStopped => !playing;
        public int particleCount => particles.Count;

        /// <summary>
        /// Only sets a flag, so no particles are ever emitted and particleCount changes only
        /// through SetParticles or Clear. In Unity, a playing system emits particles.
        /// </summary>
        public void Play() => playing = true;
        public void Stop() => playing = false;
        public void Clear() => particles.Clear();

        public int GetParticles(Particle[] into)
        {
            int n = Math.Min(into.Length, particles.Count);
            particles.CopyTo(0, into, 0, n);
            return n;
        }

        public void SetParticles(Particle[] from, int size) => particles = from.Take(size).ToList();

        /// <summary>
        /// Activation always plays the system here, while Unity plays it on activation only when
        /// its playOnAwake setting is on.
        /// </summary>
        internal override void Activated() => Play();
        internal override void Deactivated() => Stop();
    }

    public class TerrainLayer : Object
    {
        public Texture2D diffuseTexture;
    }

    public class TerrainData : Object
    {
        public Vector3 size;
        public TerrainLayer[] terrainLayers = new TerrainLayer[0];
        float[,,] alphamaps = new float[0, 0, 0];

        public int alphamapWidth => alphamaps.GetLength(1);
        public int alphamapHeight => alphamaps.GetLength(0);

        // Weights are indexed [y, x, layer].
        public float[,,] GetAlphamaps(int x, int y, int width, int height)
        {
            int layers = alphamaps.GetLength(2);
            float[,,] part = new float[height, width, layers];
            for (int j = 0; j < height; j++)
                for (int i = 0; i < width; i++)
                    for (int l = 0; l < layers; l++) part[j, i, l] = alphamaps[y + j, x + i, l];
            return part;
        }

        /// <summary>
        /// Ignores x and y and replaces the whole map with a copy of the given one; Unity writes
        /// the block into the existing map at that offset.
        /// </summary>
        public void SetAlphamaps(int x, int y, float[,,] map) => alphamaps = (float[,,])map.Clone();
    }

    public class Terrain : Component
    {
        public TerrainData terrainData;

        public static Terrain activeTerrain =>
            World.SceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Terrain>()).FirstOrDefault();
    }
}

// The scripts import this namespace; the stand-in has only the one type it needs to exist.
namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
}
