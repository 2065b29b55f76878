// Stand-in for smaller Unity pieces the scripts use: ParticleSystem (no simulation: no live particles), WWW,
// UnityEngine.Networking, Unity.Profiling's ProfilerRecorder, SceneHandle.
using System;
using System.Collections;
using System.Linq;

namespace UnityEngine
{
    public partial class ParticleSystem : Component
    {
        bool m_Playing;
        /// <summary>No particle simulation runs here, so there are never live particles.</summary>
        public int particleCount => 0;
        public void Play() => Play(true);
        public void Play(bool withChildren) { m_Playing = true; if (withChildren) foreach (var p in GetComponentsInChildren<ParticleSystem>(true)) if (p != this) p.m_Playing = true; }
        public void Clear() { }
    }

    /// <summary>The old download helper: this stand-in fetches nothing (texture null, error set) unless the URL is a file.</summary>
    public partial class WWW : IDisposable
    {
        public WWW(string url)
        {
            this.url = url;
            try
            {
                if (url != null && url.StartsWith("file://")) { bytes = System.IO.File.ReadAllBytes(new Uri(url).LocalPath); }
                else error = "WWW: network downloads are not available in the stand-in player";
            }
            catch (Exception e) { error = e.Message; }
        }
        public string url { get; }
        public string error { get; }
        public byte[] bytes { get; } = new byte[0];
        public Texture2D texture { get { if (bytes.Length == 0) return null; var t = new Texture2D(2, 2); return t.LoadImage(bytes) ? t : null; } }
        public void Dispose() { }
    }
}

namespace UnityEngine.Networking
{
    // IceTradePanel names this namespace in a using; nothing in it is called.
    public partial class UnityWebRequest
    {
    }
}

namespace UnityEngine.SceneManagement
{
    public partial struct SceneHandle : IEquatable<SceneHandle>
    {
        internal int m_Value;
        public bool Equals(SceneHandle o) => m_Value == o.m_Value;
        public override bool Equals(object o) => o is SceneHandle h && Equals(h);
        public override int GetHashCode() => m_Value;
        public static bool operator ==(SceneHandle a, SceneHandle b) => a.m_Value == b.m_Value;
        public static bool operator !=(SceneHandle a, SceneHandle b) => a.m_Value != b.m_Value;
        public static implicit operator int(SceneHandle h) => h.m_Value;
    }
}

namespace Unity.Profiling
{
    public partial struct ProfilerCategory
    {
        readonly string m_Name;
        ProfilerCategory(string name) { m_Name = name; }
        public static ProfilerCategory Memory => new ProfilerCategory("Memory");
    }
    [Flags] public enum ProfilerRecorderOptions { None = 0, StartImmediately = 1, KeepAliveDuringDomainReload = 2, CollectOnlyOnCurrentThread = 4, WrapAroundWhenCapacityReached = 8, SumAllSamplesInFrame = 16, GpuRecorder = 64, Default = 24 }

    /// <summary>No engine profiler here: recorders are never valid, so callers fall back to their own measures.</summary>
    public partial struct ProfilerRecorder : IDisposable
    {
        /// <summary>
        /// Every argument is ignored; the returned recorder never becomes valid.
        /// </summary>
        public static ProfilerRecorder StartNew(ProfilerCategory category, string statName, int capacity = 1, ProfilerRecorderOptions options = ProfilerRecorderOptions.Default) => new ProfilerRecorder();
        public bool Valid => false;
        public long LastValue => 0;
        public void Start() { }
        public void Dispose() { }
    }
}

namespace UnityEngine
{
    public enum ParticleSystemStopAction { None, Disable, Destroy, Callback }
    public partial class ParticleSystem
    {
        /// <summary>The main module's settings (kept; nothing simulates them).</summary>
        public partial struct MainModule
        {
            internal ParticleSystem m_Owner;
            public ParticleSystemStopAction stopAction { get => m_Owner.m_StopAction; set => m_Owner.m_StopAction = value; }
        }
        internal ParticleSystemStopAction m_StopAction;
        public MainModule main => new MainModule { m_Owner = this };
    }

    public partial class TrailRenderer : Renderer
    {
        /// <summary>
        /// Always 0 in this stub, unlike Unity, which reports how many points the trail currently
        /// holds.
        /// </summary>
        public int positionCount => 0;
    }

    public partial class LineRenderer { public bool loop { get; set; } }
    public partial class Camera { public bool allowDynamicResolution { get; set; } }
    public partial class Texture
    {
        internal static int s_AnisoMin = 1, s_AnisoMax = 16;
        public static void SetGlobalAnisotropicFilteringLimits(int forcedMin, int globalMax) { s_AnisoMin = forcedMin; s_AnisoMax = globalMax; }
    }

    public static partial class ScalableBufferManager
    {
        public static float widthScaleFactor { get; private set; } = 1;
        public static float heightScaleFactor { get; private set; } = 1;
        public static void ResizeBuffers(float widthScale, float heightScale) { widthScaleFactor = Mathf.Clamp01(widthScale); heightScaleFactor = Mathf.Clamp01(heightScale); }
    }

    public static partial class AudioListener
    {
        public static float volume { get; set; } = 1;
    }

    /// <summary>The one display: 1920x1080 (the window renders at Screen's size).</summary>
    public partial class Display
    {
        public static Display main { get; } = new Display();
        public int systemWidth => Screen.currentResolution.width;
        public int systemHeight => Screen.currentResolution.height;
    }

    /// <summary>Frustum planes from a camera's projection and AABB tests against them.</summary>
    public static partial class GeometryUtility
    {
        public static Plane[] CalculateFrustumPlanes(Camera camera) { var p = new Plane[6]; CalculateFrustumPlanes(camera, p); return p; }
        public static void CalculateFrustumPlanes(Camera camera, Plane[] planes)
        {
            var t = camera.transform; Vector3 pos = t.position, f = t.forward, r = t.right, u = t.up;
            float n = camera.nearClipPlane, far = camera.farClipPlane;
            float hh = camera.orthographic ? camera.orthographicSize : Mathf.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad), hw = hh * camera.aspect;
            if (camera.orthographic)
            {
                planes[0] = new Plane(r, pos - r * hw); planes[1] = new Plane(-r, pos + r * hw);
                planes[2] = new Plane(u, pos - u * hh); planes[3] = new Plane(-u, pos + u * hh);
            }
            else
            {
                planes[0] = new Plane(Vector3.Cross(u, f - r * hw).normalized, pos); planes[1] = new Plane(Vector3.Cross(f + r * hw, u).normalized, pos);
                planes[2] = new Plane(Vector3.Cross(f - u * hh, r).normalized, pos); planes[3] = new Plane(Vector3.Cross(r, f + u * hh).normalized, pos);
            }
            planes[4] = new Plane(f, pos + f * n); planes[5] = new Plane(-f, pos + f * far);
        }
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            foreach (var p in planes)
            {
                var c = bounds.center; var e = bounds.extents;
                float r = e.x * Math.Abs(p.normal.x) + e.y * Math.Abs(p.normal.y) + e.z * Math.Abs(p.normal.z);
                if (p.GetDistanceToPoint(c) + r < 0) return false;
            }
            return true;
        }
    }

    /// <summary>Unity 6's object identity value.</summary>
    public partial struct EntityId : IEquatable<EntityId>
    {
        internal int m_Id;
        public bool Equals(EntityId o) => m_Id == o.m_Id;
        public override bool Equals(object o) => o is EntityId e && Equals(e);
        public override int GetHashCode() => m_Id;
        public override string ToString() => m_Id.ToString();
        public static bool operator ==(EntityId a, EntityId b) => a.m_Id == b.m_Id;
        public static bool operator !=(EntityId a, EntityId b) => a.m_Id != b.m_Id;
    }
    public partial class Object { public EntityId GetEntityId() => new EntityId { m_Id = GetInstanceID() }; }
}

namespace UnityEngine
{
    public enum AnimationBlendMode { Blend = 0, Additive = 1 }

    /// <summary>A sound clip loaded from Resources (its length is unknown here: 0).</summary>
    public partial class AudioClip : Object
    {
    }

    /// <summary>No audio device: sources keep their settings and play state; nothing is heard.</summary>
    public partial class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool isPlaying { get; private set; }
        /// <summary>
        /// isPlaying turns true whenever a clip is set and never goes back to false by itself,
        /// unlike Unity, where it drops to false once the clip finishes playing.
        /// </summary>
        public void Play() { isPlaying = clip != null; }
        /// <summary>
        /// Plays nothing and creates no object, unlike Unity, which spawns a temporary game object
        /// with an audio source at the position.
        /// </summary>
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
    }
}

namespace UnityEngine
{
    [Serializable]
    public partial struct Keyframe
    {
        public float time, value, inTangent, outTangent;
        public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = outTangent = 0; }
        public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
    }

    /// <summary>A curve of keys evaluated with cubic Hermite segments (Unity's tangents), clamped outside its keys.</summary>
    [Serializable]
    public partial class AnimationCurve
    {
        readonly System.Collections.Generic.List<Keyframe> m_Keys = new System.Collections.Generic.List<Keyframe>();
        public AnimationCurve(params Keyframe[] keys) { if (keys != null) { m_Keys.AddRange(keys); m_Keys.Sort((a, b) => a.time.CompareTo(b.time)); } }
        public float Evaluate(float time)
        {
            if (m_Keys.Count == 0) return 0;
            if (time <= m_Keys[0].time) return m_Keys[0].value;
            var last = m_Keys[m_Keys.Count - 1];
            if (time >= last.time) return last.value;
            int i = 1; while (m_Keys[i].time < time) i++;
            Keyframe a = m_Keys[i - 1], b = m_Keys[i];
            float dt = b.time - a.time, t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
            return (2 * t3 - 3 * t2 + 1) * a.value + (t3 - 2 * t2 + t) * dt * a.outTangent + (-2 * t3 + 3 * t2) * b.value + (t3 - t2) * dt * b.inTangent;
        }
    }

    /// <summary>No asset bundles ship with the stand-in player: loading one gives null.</summary>
    public partial class AssetBundle : Object
    {
    }
}

namespace UnityEngine
{
    /// <summary>A clip's name and length (no keyframes are sampled here).</summary>
    public partial class AnimationClip : Object
    {
        public float length { get; set; }
    }

    public partial class AnimationState
    {
        internal AnimationState(AnimationClip clip, string name) { this.clip = clip; this.name = name; }
        public AnimationClip clip { get; }
        public string name { get; set; }
        public bool enabled { get; set; }
        public float weight { get; set; }
        public float speed { get; set; } = 1;
        public float time { get; set; }
        public float length => clip != null ? clip.length : 0;
        public int layer { get; set; }
    }

    /// <summary>The legacy animation player: keeps clips by name and which one plays; nothing is posed.</summary>
    public partial class Animation : Behaviour, IEnumerable
    {
        readonly System.Collections.Generic.List<AnimationState> m_States = new System.Collections.Generic.List<AnimationState>();
        public AnimationState this[string name] => m_States.Find(s => s.name == name);
        public bool Play(string animation)
        {
            var st = this[animation];
            if (st == null) return false;
            foreach (var s in m_States) if (s.layer == st.layer) { s.enabled = s == st; s.weight = s == st ? 1 : 0; }
            st.time = 0;
            return true;
        }
        /// <summary>
        /// Switches at once with no blend, unlike Unity, which fades the weights over a default
        /// fade length.
        /// </summary>
        public void CrossFade(string animation) => Play(animation);
        public IEnumerator GetEnumerator() => m_States.ToList().GetEnumerator();
    }
}
