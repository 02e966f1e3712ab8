// Stand-in for iTween (not the real library): Hash and RotateTo with the keys the game passes (x, y, z, islocal, time, delay, easetype, oncomplete, oncompletetarget).
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
	// Only linear, easeInOutExpo and easeInOutCirc are eased; any other name runs linear.
	public enum EaseType { linear, easeInOutExpo, easeInOutCirc }

	Vector3 _from;
	Vector3 _to;
	bool _local;
	bool _started;
	float _time = 1f;
	float _delay;
	float _elapsed;
	EaseType _ease;
	string _onComplete;
	GameObject _onCompleteTarget;

	public static Hashtable Hash(params object[] args)
	{
		Hashtable hash = new Hashtable();
		for (int i = 0; i + 1 < args.Length; i += 2) hash[args[i]] = args[i + 1];
		return hash;
	}

	public static void RotateTo(GameObject target, Hashtable args)
	{
		// A new rotation stops the ones still running on the object.
		foreach (iTween old in target.GetComponents<iTween>()) {
			old.enabled = false;
			Destroy(old);
		}
		iTween tween = target.AddComponent<iTween>();
		tween._to = new Vector3(Number(args, "x"), Number(args, "y"), Number(args, "z"));
		tween._local = args.ContainsKey("islocal") && (bool)args["islocal"];
		if (args.ContainsKey("time")) tween._time = System.Convert.ToSingle(args["time"]);
		if (args.ContainsKey("delay")) tween._delay = System.Convert.ToSingle(args["delay"]);
		object ease = args["easetype"];
		if (ease is EaseType) tween._ease = (EaseType)ease;
		else if (ease is string) System.Enum.TryParse((string)ease, out tween._ease);
		tween._onComplete = args["oncomplete"] as string;
		tween._onCompleteTarget = args.ContainsKey("oncompletetarget") ? (GameObject)args["oncompletetarget"] : target;
	}

	// A missing axis is NaN and keeps its value when the rotation starts.
	static float Number(Hashtable args, string key)
	{
		return args.ContainsKey(key) ? System.Convert.ToSingle(args[key]) : float.NaN;
	}

	void Update()
	{
		_elapsed += Time.deltaTime;
		if (_elapsed < _delay) return;
		if (!_started) {
			_started = true;
			_from = (_local ? transform.localRotation : transform.rotation).eulerAngles;
			if (float.IsNaN(_to.x)) _to.x = _from.x;
			if (float.IsNaN(_to.y)) _to.y = _from.y;
			if (float.IsNaN(_to.z)) _to.z = _from.z;
		}
		float t = _time > 0f ? Mathf.Clamp01((_elapsed - _delay) / _time) : 1f;
		float k = Ease(_ease, t);
		Quaternion rot = Quaternion.Euler(Angle(_from.x, _to.x, k), Angle(_from.y, _to.y, k), Angle(_from.z, _to.z, k));
		if (_local) transform.localRotation = rot;
		else transform.rotation = rot;
		if (t < 1f) return;
		enabled = false;
		Destroy(this);
		if (_onComplete != null) _onCompleteTarget.SendMessage(_onComplete, null, SendMessageOptions.DontRequireReceiver);
	}

	// Each axis takes the shorter way round.
	static float Angle(float from, float to, float k)
	{
		float d = ((to - from) % 360f + 540f) % 360f - 180f;
		return from + d * k;
	}

	static float Ease(EaseType ease, float t)
	{
		if (t <= 0f || t >= 1f) return t;
		switch (ease) {
		case EaseType.easeInOutExpo:
			return t < 0.5f ? (float)System.Math.Pow(2, 20 * t - 10) / 2f : 1f - (float)System.Math.Pow(2, 10 - 20 * t) / 2f;
		case EaseType.easeInOutCirc:
			float u = t < 0.5f ? 2f * t : 2f - 2f * t;
			float c = (1f - (float)System.Math.Sqrt(1f - u * u)) / 2f;
			return t < 0.5f ? c : 1f - c;
		}
		return t;
	}
}
