// Stand-ins for UnityEngine.Animator and the legacy Animation (headless). Animator keeps its parameters and triggers;
// an animation event that a scene relies on is attached by the scene builder (AddEvent) and sent when its state plays.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Animator : MonoBehaviour
    {
        class AnimEvent { public string State; public float Time; public string Message; }

        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        List<AnimEvent> events = new List<AnimEvent>(); // not readonly: an instance of a prefab keeps its clips' events
        string state;

        public float speed = 1f;
        public string defaultState;

        // Scene builders: send `message` to this object `time` seconds after `state` (a state or trigger name) starts.
        public void AddEvent(string stateOrTrigger, float time, string message)
        {
            events.Add(new AnimEvent { State = stateOrTrigger, Time = time, Message = message });
        }

        void OnEnable() { if (defaultState != null) Enter(defaultState); }

        void Enter(string name)
        {
            state = name;
            foreach (var e in events.Where(e => e.State == name).ToArray())
            {
                var msg = e.Message;
                // Events fire after Time / speed, or after plain Time when speed is 0 or less,
                // whereas a Unity Animator at speed 0 does not advance and fires no events.
                Engine.After(speed > 0 ? e.Time / speed : e.Time, this, () => { if (state == name) gameObject.SendMessage(msg, SendMessageOptions.DontRequireReceiver); });
            }
        }

        /// <summary>
        /// Setting a trigger also enters the state of the same name at once and schedules that
        /// name's added events, whereas Unity only sets the parameter and leaves transitions to the
        /// controller.
        /// </summary>
        public void SetTrigger(string name) { parameters[name] = true; Enter(name); }
        public void ResetTrigger(string name) { parameters[name] = false; }
        public void SetBool(string name, bool value) { parameters[name] = value; }
        public bool GetBool(string name) { object v; return parameters.TryGetValue(name, out v) && v is bool b && b; }
        public void StopPlayback() { }
    }

    public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8, Clamp = 1 }
    public enum AnimationCullingType { AlwaysAnimate, BasedOnRenderers }
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

    public class AnimationClip : Object
    {
        public float length { get; set; } = 1f;
        public WrapMode wrapMode { get; set; }
    }

    public class AnimationState
    {
        public string name { get; set; }
        public AnimationClip clip { get; internal set; }
        public float speed { get; set; } = 1f;
        public float time { get; set; }
        public float length { get { return clip != null ? clip.length : 0f; } }
        public WrapMode wrapMode { get; set; }
        public bool enabled { get; set; }
    }

    // Legacy Animation: plays one clip at a time by name, with a queue; clips end after their length.
    public class Animation : MonoBehaviour, IEnumerable
    {
        readonly List<AnimationState> states = new List<AnimationState>();
        AnimationState playing;
        string queued;
        public WrapMode wrapMode;
        public bool playAutomatically = true;
        public bool animatePhysics;
        public AnimationCullingType cullingType;

        public AnimationState this[string name] { get { return states.FirstOrDefault(s => s.name == name); } }
        public void AddClip(AnimationClip c, string name)
        {
            states.RemoveAll(s => s.name == name);
            states.Add(new AnimationState { name = name, clip = c, wrapMode = c != null ? c.wrapMode : WrapMode.Default });
        }

        WrapMode Mode(AnimationState s) { return s.wrapMode != WrapMode.Default ? s.wrapMode : wrapMode; }
        bool Ended(AnimationState s) { return Mode(s) != WrapMode.Loop && Mode(s) != WrapMode.PingPong && Mode(s) != WrapMode.ClampForever && s.time >= s.length; }

        public bool isPlaying { get { return playing != null && !Ended(playing); } }
        public bool IsPlaying(string name) { return isPlaying && playing.name == name; }
        public bool Play(string name) { return Play(name, PlayMode.StopSameLayer); }
        public bool Play(string name, PlayMode mode)
        {
            var s = this[name];
            if (s == null) return false;
            playing = s;
            s.time = 0f;
            s.enabled = true;
            queued = null;
            return true;
        }
        /// <summary>
        /// The fade length is ignored and the clip plays at once, whereas Unity blends over
        /// fadeLength seconds.
        /// </summary>
        public void CrossFade(string name, float fadeLength) { Play(name); }
        public AnimationState CrossFadeQueued(string name, float fadeLength)
        {
            if (isPlaying) queued = name; else Play(name);
            return this[name];
        }

        void Update()
        {
            if (playing == null) return;
            playing.time += Time.deltaTime * playing.speed;
            if (Ended(playing) && queued != null) Play(queued);
        }

        public IEnumerator GetEnumerator() { return states.ToArray().GetEnumerator(); }
    }
}
