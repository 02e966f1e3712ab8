// Stand-in for UnityEngine.Animator (not the real engine): named looping states with a length and animation events, parameters, layer weights, mapped bones.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        [Serializable] class AnimEvent { public string method; public float time; public string parameter; }
        [Serializable] class AnimState { public string name; public float length; public List<AnimEvent> events = new List<AnimEvent>(); }
        [Serializable] class AnimParam { public string name; public float value; }
        [Serializable] class BoneMap { public HumanBodyBones bone; public Transform transform; }

        List<AnimState> _states = new List<AnimState>();
        List<AnimParam> _params = new List<AnimParam>();
        List<BoneMap> _bones = new List<BoneMap>();
        List<float> _layerWeights = new List<float> { 1f };
        AnimState _current, _next;
        float _time, _nextTime, _fadeEnd;

        public float speed = 1f;

        // Host extras: the states and events the controller and clips would hold, and the avatar's bones.
        public void AddState(string name, float length = 1f)
        {
            _states.Add(new AnimState { name = name, length = length });
        }

        public void AddEvent(string state, string method, float normalizedTime, string stringParameter = null)
        {
            Find(state).events.Add(new AnimEvent { method = method, time = normalizedTime, parameter = stringParameter });
        }

        public void MapBone(HumanBodyBones bone, Transform t)
        {
            _bones.Add(new BoneMap { bone = bone, transform = t });
        }

        AnimState Find(string name)
        {
            AnimState s = _states.Find(x => x.name == name);
            if (s == null) Debug.LogWarning("Animator.GotoState: State could not be found");
            return s;
        }

        // Play keeps the time when asked for the current state without a time, as in Unity.
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            // Play and CrossFade ignore the layer argument in this stub; Unity plays the state on
            // the given layer.
            AnimState s = Find(stateName);
            if (s == null) return;
            if (s != _current || !float.IsNegativeInfinity(normalizedTime)) _time = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
            _current = s;
            _next = null;
        }

        // The fade is normalized to the current state's length, as in Unity; the current state keeps running until it ends.
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            AnimState s = Find(stateName);
            if (s == null) return;
            _nextTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
            if (_current == null || normalizedTransitionDuration <= 0f) { _current = s; _time = _nextTime; _next = null; return; }
            _next = s;
            _fadeEnd = _time + normalizedTransitionDuration;
        }

        internal override void EngineUpdate()
        {
            if (_current == null) return;
            float from = _time;
            _time += Time.deltaTime * speed / _current.length;
            float to = _time;
            AnimState fired = _current;
            if (_next != null && _time >= _fadeEnd) { _current = _next; _next = null; _time = _nextTime; }
            foreach (AnimEvent e in fired.events)
                for (float k = MathF.Floor(from); k <= MathF.Floor(to); k++)
                    if (k + e.time >= from && k + e.time < to) gameObject.SendMessage(e.method, e.parameter);
        }

        /// <summary>
        /// layerIndex is ignored in this stub; Unity reports the state of the given layer.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            if (_current == null) return new AnimatorStateInfo();
            return new AnimatorStateInfo(_current.name, _time);
        }

        AnimParam Param(string name)
        {
            AnimParam p = _params.Find(x => x.name == name);
            if (p == null) _params.Add(p = new AnimParam { name = name });
            return p;
        }

        public void SetFloat(string name, float value, float dampTime, float deltaTime)
        {
            AnimParam p = Param(name);
            p.value = dampTime <= 0f ? value : p.value + (value - p.value) * Mathf.Clamp01(deltaTime / dampTime);
        }
        /// <summary>
        /// Parameters are only stored in this stub; unlike Unity, no transition reads them, so they
        /// never change the playing state.
        /// </summary>
        public void SetInteger(string name, int value) { Param(name).value = value; }
        public void SetBool(string name, bool value) { Param(name).value = value ? 1f : 0f; }

        /// <summary>
        /// Layer weights are only stored in this stub and change nothing in what plays; Unity
        /// blends the layer by its weight.
        /// </summary>
        public void SetLayerWeight(int layerIndex, float weight)
        {
            while (_layerWeights.Count <= layerIndex) _layerWeights.Add(0f);
            _layerWeights[layerIndex] = weight;
        }

        public Transform GetBoneTransform(HumanBodyBones humanBoneId)
        {
            BoneMap b = _bones.Find(x => x.bone == humanBoneId);
            return b == null ? null : b.transform;
        }

        public static int StringToHash(string name) { return (int)Crc32.Compute(System.Text.Encoding.UTF8.GetBytes(name)); }
    }

    public struct AnimatorStateInfo
    {
        int _shortNameHash, _fullPathHash;
        float _normalizedTime;

        internal AnimatorStateInfo(string name, float normalizedTime)
        {
            _shortNameHash = Animator.StringToHash(name);
            _fullPathHash = Animator.StringToHash("Base Layer." + name);
            _normalizedTime = normalizedTime;
        }

        public bool IsName(string name) { int h = Animator.StringToHash(name); return h == _shortNameHash || h == _fullPathHash; }
        public float normalizedTime { get { return _normalizedTime; } }
    }
}
