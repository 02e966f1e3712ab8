/*
 * Keeps a serialized table of face presets and hands the chosen one to js5Emotion. SetFaceType
 * picks the entry at the preset's enum index. Update sees that the preset differs from the last
 * one applied and pushes the eye, mouth, teeth and tongue values through _root._Emotion once.
 * Start rewrites each entry's preset to its index, so the table order must follow JsFacePreset,
 * with none first.
 */
using UnityEngine;

public class js5Face : MonoBehaviour {
	private js5Root _root;

	/// <summary>
	/// Setting this leaves _CurrentPreset alone, so Update pushes it only if a preset change is
	/// pending.
	/// </summary>
	public FaceTypeInfo CurrentFaceType {
		set { _CurrentFaceTypeInfo = value; }
		get { return _CurrentFaceTypeInfo; }
	}

	public FaceTypeInfo[] FaceTypeInfoList {
		get { return _FaceTypeInfo; }
	}

	/// <summary>
	/// Selecting the preset that is already applied does not reapply it.
	/// </summary>
	public void SetFaceType(JsFacePreset preset) {
		_CurrentFaceTypeInfo = _FaceTypeInfo [(int)preset];
		_CurrentPreset = preset;
	}

	[System.Serializable]
	public struct FaceTypeInfo {
		public JsFacePreset preset;
		public js5Emotion.EyeType eyeType;
		public float targetBias;

		public float upOpen;
		public float upClose;
		public float dnOpen;
		public float dnClose;

		public float upperTeeth;
		public float lowerTeeth;
		public float tonInOut;
		public float tonLen;
		public float tonUpDown;
		public float tonLR;

		public bool mabatakiOK;
	}

	public enum JsFacePreset {
		none, 
		普通, 普通明るい, 普通暗い, 笑顔大, 笑顔中, 笑顔小, 半目寝ぼけ, かわいい眠り, オッサン眠り, 泣き, 苦痛大, 苦痛中, 苦痛小, 怒り大, 怒り中, 怒り小, おあいそ, 媚, テチチ, デス, 媚逆, オドロキ, 恍惚
	}

	private JsFacePreset _CurrentPreset;
	private JsFacePreset _SavePreset;
	private FaceTypeInfo _CurrentFaceTypeInfo;

	[SerializeField] private FaceTypeInfo[] _FaceTypeInfo;
	private string[] _PresetNames = System.Enum.GetNames(typeof(JsFacePreset));
	public string[] PresetNames { get { return _PresetNames; } }

	// Use this for initialization
	void Start () {
		_root = GetComponent<js5Root> ();
		// A preset set before Start counts as already applied and is not pushed.
		_SavePreset = _CurrentPreset;

		for (int a = 0; a < _FaceTypeInfo.Length; a++) {
			_FaceTypeInfo [a].preset = (JsFacePreset)a;
		}
	}

	void Update() {
		if (_SavePreset != _CurrentPreset) {
			_root._Emotion.SetEyeType (_CurrentFaceTypeInfo.eyeType, _CurrentFaceTypeInfo.targetBias);
			_root._Emotion.SetMouse (_CurrentFaceTypeInfo.upOpen, _CurrentFaceTypeInfo.upClose, _CurrentFaceTypeInfo.dnOpen, _CurrentFaceTypeInfo.dnClose);
			_root._Emotion.UpperTeech (_CurrentFaceTypeInfo.upperTeeth);
			_root._Emotion.LowerTeeth (_CurrentFaceTypeInfo.lowerTeeth);
			_root._Emotion.TongInOut (_CurrentFaceTypeInfo.tonInOut);
			_root._Emotion.TongLen (_CurrentFaceTypeInfo.tonLen);
			_root._Emotion.TongUpDown (_CurrentFaceTypeInfo.tonUpDown);
			_root._Emotion.TongLR (_CurrentFaceTypeInfo.tonLR);

			_SavePreset = _CurrentPreset;
		}
	}
}
