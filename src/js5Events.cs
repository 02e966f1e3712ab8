using UnityEngine;

/// <summary>
/// Sleep breathing: while _NeikiTes is on (js5Think's sleep), a soft "tes" breath every few
/// seconds.
/// </summary>
public class js5Events : MonoBehaviour
{
	public bool		_NeikiTes;		//寝息

	const float		NEIKI_SEC = 3f;
	const float		NEIKI_VOL = 0.05f;

	js5Root			_root;
	float			_NextNeiki;

	void Start()
	{
		_root = GetComponent<js5Root>();
	}

	void Update()
	{
		if (!_NeikiTes || _root.RootPause || _NextNeiki > Time.time) { return; }
		_NextNeiki = Time.time + NEIKI_SEC;
		// The creature is asleep, so the voice must play past js5Sound's awake check.
		_root._Sound.PlayVoiceMust(js5SndMap.VoiceMap.TES12_て酢ぅr_低, NEIKI_VOL);
	}
}
