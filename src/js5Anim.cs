using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// The creature's Animator states by name. Names are taken with or without the "rig|" prefix
/// and always played and reported as "rig|X".
/// `side` picks the mirrored clip: a negative side sets the Animator's "Mirror" bool (the sleep
/// roll plays the same state with side 1 and -1), 0 and 1 play it as made.
/// </summary>
public class js5Anim : MonoBehaviour
{
	public enum StanceStep
	{
		walking,		//rig|Moving
		walkScore4,		//立ち姿勢、すぐ歩ける
		sitting,
		lying
	}

	const string	PREFIX = "rig|";
	const float		FADE = 0.1f;			//CrossFadeの長さ（今のステートの長さに対する割合）

	static readonly string[] _SittingStates = { "rig|Osuwari", "rig|OsuwariCatch", "rig|OsuwariEat", "rig|NakiSuwari", "rig|Hizadachi", "rig|UnkoPose", "rig|UnkoPP" };
	static readonly string[] _LyingStates = { "rig|DownFace", "rig|DownBack", "rig|KamePP", "rig|AomukeKamePP", "rig|KameJitabata", "rig|AomukeNeteru", "rig|AomukeNeteru2", "rig|AomukeNeteru2b", "rig|YokomukiNeteru" };

	Animator		_Animator;
	List<string>	_KnownStates = new List<string>();	//GetCurrentStateName用

	[SerializeField] string	_RegistState;
	int				_RegistSide;
	string[]		_Sequence;
	int[]			_SequenceSides;
	int				_SequenceIdx;
	UnityAction		_Callback;

	void Awake()
	{
		_Animator = GetComponent<Animator>();
	}

	string Normalize(string state)
	{
		string name = state.StartsWith(PREFIX) ? state : PREFIX + state;
		if (!_KnownStates.Contains(name)) { _KnownStates.Add(name); }
		return name;
	}

	public void MakeTransition(string state, int side = 0, UnityAction cb = null)
	{
		MakeTransition(new string[] { state }, new int[] { side }, cb);
	}

	/// <summary>
	/// Plays the states one after the other, each once through; the last one stays. cb is called
	/// when the last one has played once. Asking again for the state and side already asked is
	/// ignored, so callers may ask every frame.
	/// </summary>
	public void MakeTransition(string[] states, int[] sides, UnityAction cb = null)
	{
		string first = Normalize(states[0]);
		if (states.Length == 1 && first == _RegistState && sides[0] == _RegistSide && _SequenceIdx >= _Sequence.Length - 1) { return; }

		_Sequence = new string[states.Length];
		for (int i = 0; i < states.Length; i++) { _Sequence[i] = Normalize(states[i]); }
		_SequenceSides	= sides;
		_SequenceIdx	= 0;
		_Callback		= cb;
		Transit(false);
	}

	void Transit(bool direct)
	{
		_RegistState	= _Sequence[_SequenceIdx];
		_RegistSide		= _SequenceSides[_SequenceIdx];
		_Animator.SetBool("Mirror", _RegistSide < 0);
		if (direct) {
			_Animator.Play(_RegistState, 0, 0f);
		} else {
			_Animator.CrossFade(_RegistState, FADE);
		}
	}

	void Update()
	{
		if (_Sequence == null || !IsStateDone(_RegistState)) { return; }
		if (_SequenceIdx < _Sequence.Length - 1) {
			_SequenceIdx++;
			Transit(false);
		} else if (_Callback != null) {
			UnityAction cb = _Callback;
			_Callback = null;
			cb();
		}
	}

	public void DirectPlay(string state, int side)
	{
		_Sequence		= new string[] { Normalize(state) };
		_SequenceSides	= new int[] { side };
		_SequenceIdx	= 0;
		_Callback		= null;
		Transit(true);
	}

	/// <summary>
	/// Drops the rest of a sequence and its callback; the next request always plays.
	/// </summary>
	public void Stop()
	{
		_Sequence		= null;
		_Callback		= null;
		_RegistState	= null;
	}

	/// <summary>
	/// The state the Animator is in ("rig|X"), or empty before any state was asked for.
	/// </summary>
	public string GetCurrentStateName()
	{
		AnimatorStateInfo info = _Animator.GetCurrentAnimatorStateInfo(0);
		foreach (string name in _KnownStates) {
			if (info.IsName(name)) { return name; }
		}
		return string.Empty;
	}

	public string GetCurrentRegistStateName()
	{
		return _RegistState;
	}

	public float GetCurrentStateTime()
	{
		return _Animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
	}

	public bool IsStateDone(string state, float normalizedTime = 1f)
	{
		AnimatorStateInfo info = _Animator.GetCurrentAnimatorStateInfo(0);
		return info.IsName(Normalize(state)) && info.normalizedTime >= normalizedTime;
	}

	public StanceStep GetCurrentStance()
	{
		string name = GetCurrentStateName();
		if (name == PREFIX + "Moving") { return StanceStep.walking; }
		if (System.Array.IndexOf(_SittingStates, name) >= 0) { return StanceStep.sitting; }
		if (System.Array.IndexOf(_LyingStates, name) >= 0) { return StanceStep.lying; }
		return StanceStep.walkScore4;
	}

	public void SetLayerWeight(int layer, float weight)
	{
		_Animator.SetLayerWeight(layer, weight);
	}

	public void SetInt(string name, int value)
	{
		_Animator.SetInteger(name, value);
	}

	public void SetSpeed(float speed)
	{
		_Animator.speed = speed;
	}

	public void ResetSpeed()
	{
		_Animator.speed = 1f;
	}
}
