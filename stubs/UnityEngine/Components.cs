// Stand-in for the Unity engine's built-in components and assets the scripts touch. There is no
// renderer, no physics solver and no sound device: Renderer, Material, ParticleSystem, Light,
// Camera, Sprite and Font keep their state; Collider takes part in the trigger contacts Engine
// computes; AudioSource logs the clip it plays; Animator sends the animation events the host
// registered for its triggers and looping clips.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Material : Object
    {
        public Color color = Color.white;
        public Material() { }
        public Material(Material source) { name = source?.name; color = source?.color ?? Color.white; }
    }

    public class Sprite : Object { }
    public class Font : Object { }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material material = new Material();
    }

    public class MeshRenderer : Renderer { }

    public class ParticleSystem : Component
    {
        public struct MainModule
        {
            public float startLifetimeMultiplier;
        }
        public MainModule main = new MainModule { startLifetimeMultiplier = 1f };
        public Color startColor = Color.white;

        /// <summary>One particle; nothing is simulated here, so a system holds none.</summary>
        public struct Particle
        {
            public Vector3 position;
        }
        public int GetParticles(Particle[] particles) => 0;
        bool playing;
        public void Play() => playing = true;
        public void Stop() => playing = false;
    }

    public class Light : Behaviour { }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
    }

    public class BoxCollider : Collider { }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public void PlayOneShot(AudioClip oneShot)
        {
            if (oneShot != null) Debug.Log("[sound] " + oneShot.name);
        }
    }

    /// <summary>One animation event as a clip would hold it: after the trigger (or, with no
    /// trigger, every loop of the clip) the function is sent at the time in seconds.</summary>
    [System.Serializable]
    public class AnimationEvent
    {
        public string trigger;
        public float time;
        public string functionName;
    }

    public enum AnimatorUpdateMode { Normal, UnscaledTime }

    public class Animator : Behaviour
    {
        public float speed = 1f;
        public AnimatorUpdateMode updateMode;
        /// <summary>Host side: the events of the clips the controller would play.</summary>
        public List<AnimationEvent> events = new List<AnimationEvent>();
        /// <summary>Host side: the length of the looping clip whose events have no trigger (0 for none).</summary>
        public float loopLength;
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        readonly List<(float left, string function)> pending = new List<(float, string)>();
        float loopClock;
        public void SetTrigger(string name)
        {
            foreach (AnimationEvent e in events.Where(e => e.trigger == name)) pending.Add((e.time, e.functionName));
        }
        public void SetBool(string name, bool value) => bools[name] = value;

        internal static void Tick(float deltaTime, float unscaledDeltaTime)
        {
            foreach (Animator a in Engine.FindAll(typeof(Animator), false).Cast<Animator>().ToList())
                a.Advance((a.updateMode == AnimatorUpdateMode.UnscaledTime ? unscaledDeltaTime : deltaTime) * a.speed);
        }

        void Advance(float dt)
        {
            if (!enabled || destroyed || dt <= 0) return;
            var due = new List<string>();
            for (int i = 0; i < pending.Count; i++)
            {
                float left = pending[i].left - dt;
                if (left <= 0) due.Add(pending[i].function);
                pending[i] = (left, pending[i].function);
            }
            pending.RemoveAll(p => p.left <= 0);
            if (loopLength > 0)
            {
                float from = loopClock, to = loopClock + dt;
                foreach (AnimationEvent e in events.Where(e => string.IsNullOrEmpty(e.trigger)))
                    for (float t = e.time; t < to; t += loopLength)
                        if (t >= from) due.Add(e.functionName);
                loopClock = to % loopLength;
            }
            foreach (string f in due)
            {
                if (destroyed || !enabled || !gameObject.activeInHierarchy) return;
                gameObject.SendMessage(f);
            }
        }
    }
}
