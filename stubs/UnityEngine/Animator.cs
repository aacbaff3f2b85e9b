// Stand-in for Unity's Mecanim: Animator, RuntimeAnimatorController, AnimationClip, AnimatorStateInfo.
// A small one-layer state machine. An int parameter selects a state by index (default: "iState" picks
// Idle, Move, Attack, Damage, Die, Clear, Skill, Stun, the game's FSMBase.eState order, as its Any-State
// transitions do); a trigger moves to the state the controller maps it to (or the state of that name).
// A change of state is a short transition (0.1 s of animation time, and at least two frames), during
// which IsInTransition(0) is true and GetNextAnimatorStateInfo(0) names the destination; the
// destination's clock starts with the transition. At the end of its clip a state loops, holds, or
// exits to another state (by default Idle/Move/Stun loop, Attack/Damage exit to the default state,
// everything else holds; the controller may say otherwise). As a state's clock passes an event's time
// (each cycle for a looping state), the event's method is called on every component of the
// Animator's GameObject that has it, as Unity's animation events do. Which events a state raises,
// and the clip lengths, are data of the controller (loaded from an asset bundle, see AssetBundle.cs).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public float length { get; set; } = 1f;
        public AnimationClip() { }
        public AnimationClip(string clipName, float clipLength) { name = clipName; length = clipLength; }
    }

    /// <summary>One animation event: the method name, its time in the state's clip, an optional argument.</summary>
    public class AnimatorEventData
    {
        public string function;
        public float time;
        public object parameter;   // null, int, float or string
        public AnimatorEventData(string function, float time, object parameter = null)
        { this.function = function; this.time = time; this.parameter = parameter; }
    }

    /// <summary>A state of a controller: its clip, what happens at the clip's end, its events.</summary>
    public class AnimatorStateData
    {
        public string name;
        public string clip;          // clip name, default = the state name
        public bool? loop;           // null = default by name
        public string exit;          // state entered when a non-looping clip ends; "" = hold; null = default
        public readonly List<AnimatorEventData> events = new List<AnimatorEventData>();
        public AnimatorStateData(string name) { this.name = name; }
    }

    public class RuntimeAnimatorController : Object
    {
        internal static readonly string[] DefaultIntStates = { "Idle", "Move", "Attack", "Damage", "Die", "Clear", "Skill", "Stun" };

        internal readonly Dictionary<string, AnimatorStateData> states = new Dictionary<string, AnimatorStateData>();
        internal readonly List<AnimationClip> clips = new List<AnimationClip>();
        internal readonly Dictionary<string, string[]> intStates = new Dictionary<string, string[]>();
        internal readonly Dictionary<string, string> triggers = new Dictionary<string, string>();
        public string defaultState = "Idle";

        public AnimationClip[] animationClips => clips.ToArray();

        public AnimatorStateData State(string stateName)
        {
            if (!states.TryGetValue(stateName, out var s)) states[stateName] = s = new AnimatorStateData(stateName);
            return s;
        }

        public RuntimeAnimatorController AddEvent(string stateName, string function, float time, object parameter = null)
        {
            State(stateName).events.Add(new AnimatorEventData(function, time, parameter));
            return this;
        }

        public RuntimeAnimatorController SetClip(string clipName, float length)
        {
            var c = clips.Find(x => x.name == clipName);
            if (c == null) clips.Add(new AnimationClip(clipName, length)); else c.length = length;
            return this;
        }

        public void SetIntStates(string parameter, params string[] stateNames) => intStates[parameter] = stateNames;
        public void SetTriggerState(string trigger, string stateName) => triggers[trigger] = stateName;

        internal string StateForInt(string parameter, int value)
        {
            if (!intStates.TryGetValue(parameter, out var names))
            {
                if (parameter != "iState") return null;
                names = DefaultIntStates;
            }
            return value >= 0 && value < names.Length ? names[value] : null;
        }

        internal float LengthOf(string stateName)
        {
            string clipName = states.TryGetValue(stateName, out var s) && s.clip != null ? s.clip : stateName;
            var c = clips.Find(x => x.name == clipName);
            if (c == null && clipName == "Die") c = clips.Find(x => x.name == "Dead");
            return c != null && c.length > 0f ? c.length : 1f;
        }

        internal bool Loops(string stateName)
        {
            if (states.TryGetValue(stateName, out var s) && s.loop.HasValue) return s.loop.Value;
            return stateName == "Idle" || stateName == "Move" || stateName == "Stun" || stateName == defaultState;
        }

        internal string ExitOf(string stateName)
        {
            if (states.TryGetValue(stateName, out var s) && s.exit != null) return s.exit.Length == 0 ? null : s.exit;
            return stateName == "Attack" || stateName == "Damage" ? defaultState : null;
        }

        internal List<AnimatorEventData> EventsOf(string stateName)
            => states.TryGetValue(stateName, out var s) ? s.events : null;

        /// <summary>Used when an Animator has no controller: the default state names, no events.</summary>
        internal static readonly RuntimeAnimatorController Empty = new RuntimeAnimatorController();
    }

    public struct AnimatorStateInfo
    {
        internal string _name;
        internal float _time, _length;
        internal bool _loop;

        public bool IsName(string name) => name != null && (name == _name || name == "Base Layer." + _name);
    }

    public class Animator : Behaviour
    {
        const float TransitionSeconds = 0.1f;
        const int TransitionMinFrames = 2;

        RuntimeAnimatorController _controller;
        readonly Dictionary<string, int> _ints = new Dictionary<string, int>();
        readonly HashSet<string> _triggers = new HashSet<string>();

        // the one layer: current state, and the destination while in transition
        string _cur; float _curTime = -1f, _curFired = -1f;
        string _next; float _nextTime, _nextFired, _transTime, _transDur; int _transFrames;

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => _controller;
            set { if (!ReferenceEquals(_controller, value)) { _controller = value; ResetLayer(); } }
        }

        RuntimeAnimatorController Ctl => _controller != null ? _controller : RuntimeAnimatorController.Empty;

        // ---- parameters ---------------------------------------------------------------------------
        public void SetInteger(string name, int value) => _ints[name] = value;
        public void SetTrigger(string name) => _triggers.Add(name);

        // ---- state queries ------------------------------------------------------------------------
        public bool IsInTransition(int layerIndex) { EnsureState(); return _next != null; }

        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex)
            => _next != null ? Info(_next, _nextTime) : default;

        AnimatorStateInfo Info(string state, float time)
            => new AnimatorStateInfo { _name = state, _time = Math.Max(0f, time), _length = Ctl.LengthOf(state), _loop = Ctl.Loops(state) };

        // ---- direct control -----------------------------------------------------------------------
        /// <summary>Restarts the state machine in the state the parameters select (parameters are kept).</summary>
        public void Rebind()
        {
            _triggers.Clear();
            ResetLayer();
        }

        void ResetLayer()
        {
            _cur = null; _next = null;
            EnsureState();
        }

        void EnsureState()
        {
            if (_cur != null) return;
            Enter(SelectedState() ?? Ctl.defaultState);
        }

        void Enter(string state)
        {
            _cur = state; _curTime = 0f; _curFired = -1f; _next = null;
        }

        void StartTransition(string state, float seconds)
        {
            _next = state; _nextTime = 0f; _nextFired = -1f;
            _transTime = 0f; _transDur = Math.Max(0f, seconds); _transFrames = 0;
        }

        string SelectedState()
        {
            foreach (var kv in _ints)
            {
                var s = Ctl.StateForInt(kv.Key, kv.Value);
                if (s != null) return s;
            }
            return null;
        }

        // ---- the update, delivered by the engine loop ---------------------------------------------
        void OnEnable()
        {
            ResetLayer();
        }

        void Update()
        {
            Step(Time.deltaTime);
        }

        void Step(float dt)
        {
            EnsureState();
            var ctl = Ctl;
            if (_next != null)
            {
                string next = _next;
                _nextTime += dt;
                Fire(next, ref _nextFired, _nextTime);
                if (_next != next) return;          // an event moved the machine
                _transTime += dt;
                _transFrames++;
                if (_transTime >= _transDur && _transFrames >= TransitionMinFrames)
                {
                    _cur = _next; _curTime = _nextTime; _curFired = _nextFired; _next = null;
                }
                return;
            }

            // triggers, then the int parameter, start transitions (as Any-State transitions do)
            foreach (var trig in _triggers)
            {
                string target = ctl.triggers.TryGetValue(trig, out var t) ? t : ctl.states.ContainsKey(trig) ? trig : null;
                if (target == null) continue;
                _triggers.Remove(trig);
                StartTransition(target, TransitionSeconds);
                Step(dt);
                return;
            }
            string selected = SelectedState();
            if (selected != null && selected != _cur)
            {
                StartTransition(selected, TransitionSeconds);
                Step(dt);
                return;
            }

            string cur = _cur;
            _curTime += dt;
            Fire(cur, ref _curFired, _curTime);
            if (_cur != cur || _next != null) return;
            float len = ctl.LengthOf(cur);
            if (_curTime >= len && !ctl.Loops(cur))
            {
                string exit = ctl.ExitOf(cur);
                if (exit != null) StartTransition(exit, TransitionSeconds);
            }
        }

        /// <summary>Raises the state's events whose time lies in (fired, time], each cycle for a looping state.</summary>
        void Fire(string state, ref float fired, float time)
        {
            var ctl = Ctl;
            var events = ctl.EventsOf(state);
            if (events == null || events.Count == 0 || time <= fired) { fired = time; return; }
            float len = ctl.LengthOf(state);
            bool loop = ctl.Loops(state);
            float from = fired;
            fired = time;
            int firstCycle = loop ? (int)Math.Floor(Math.Max(0f, from) / len) : 0;
            int lastCycle = loop ? (int)Math.Floor(time / len) : 0;
            if (lastCycle - firstCycle > 100) firstCycle = lastCycle - 100;
            var due = new List<KeyValuePair<float, AnimatorEventData>>();
            for (int c = firstCycle; c <= lastCycle; c++)
                foreach (var ev in events)
                {
                    float at = c * len + Math.Min(Math.Max(ev.time, 0f), len);
                    if (at > from && at <= time) due.Add(new KeyValuePair<float, AnimatorEventData>(at, ev));
                }
            due.Sort((a, b) => a.Key.CompareTo(b.Key));
            foreach (var d in due) Raise(d.Value);
        }

        void Raise(AnimatorEventData ev)
        {
            var go = gameObject;
            if (go == null) return;
            foreach (var comp in go.GetComponents<Component>())
            {
                if (comp == null) continue;
                var m = FindHandler(comp.GetType(), ev.function, ev.parameter, out object[] args);
                if (m == null) continue;
                try { m.Invoke(comp, args); }
                catch (TargetInvocationException e) { Debug.LogError(e.InnerException?.ToString() ?? e.ToString()); }
            }
        }

        static readonly Dictionary<(Type, string), MethodInfo[]> s_methods = new Dictionary<(Type, string), MethodInfo[]>();

        static MethodInfo FindHandler(Type type, string name, object parameter, out object[] args)
        {
            args = null;
            MethodInfo[] found;
            lock (s_methods)
            {
                if (!s_methods.TryGetValue((type, name), out found))
                {
                    var list = new List<MethodInfo>();
                    for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                        foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                            if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition
                                && !list.Exists(x => x.GetBaseDefinition() == m.GetBaseDefinition()))
                                list.Add(m);
                    s_methods[(type, name)] = found = list.ToArray();
                }
            }
            if (found.Length == 0) return null;
            // with an argument: the one-parameter method that takes it; without: the parameterless one
            foreach (var m in found)
            {
                var ps = m.GetParameters();
                if (parameter != null && ps.Length == 1 && TryConvert(parameter, ps[0].ParameterType, out var a)) { args = new[] { a }; return m; }
                if (parameter == null && ps.Length == 0) return m;
            }
            foreach (var m in found)
            {
                var ps = m.GetParameters();
                if (ps.Length == 0) return m;
                var pt = ps[0].ParameterType;
                args = new[] { pt.IsValueType ? Activator.CreateInstance(pt) : pt == typeof(string) ? "" : null };
                return m;
            }
            return null;
        }

        static bool TryConvert(object value, Type type, out object result)
        {
            result = null;
            try
            {
                if (type.IsInstanceOfType(value)) { result = value; return true; }
                if (type == typeof(int) || type == typeof(float) || type == typeof(string) || type == typeof(double))
                {
                    result = Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
                    return true;
                }
                if (type.IsEnum) { result = Enum.ToObject(type, Convert.ToInt32(value)); return true; }
            }
            catch (Exception) { }
            return false;
        }
    }
}
