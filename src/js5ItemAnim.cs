using UnityEngine;

/// <summary>
/// Skirt and apron of the dress ("fuku.002"), lifted and let down through its blend shapes.
/// </summary>
public class js5ItemAnim : MonoBehaviour
{
	const string	FUKU = "fuku.002";
	const string	SKIRT_MORPH = "skirt_Up";
	const string	EPRON_MORPH = "epron_Up";
	const float		MOVE_SEC = 0.2f;

	js5Root			_root;
	[SerializeField] bool	_SkirtUp;

	void Start()
	{
		_root = GetComponent<js5Root>();
	}

	public bool IsSkirtUP()
	{
		return _SkirtUp;
	}

	public void SkirtUp()
	{
		_SkirtUp = true;
		_root._Morph.SetMorphTarget(FUKU, SKIRT_MORPH, 100f, MOVE_SEC);
	}

	public void SkirtReset()
	{
		_SkirtUp = false;
		_root._Morph.SetMorphTarget(FUKU, SKIRT_MORPH, 0f, MOVE_SEC);
	}

	public void EpronUP()
	{
		_root._Morph.SetMorphTarget(FUKU, EPRON_MORPH, 100f, MOVE_SEC);
	}

	public void EpronReset()
	{
		_root._Morph.SetMorphTarget(FUKU, EPRON_MORPH, 0f, MOVE_SEC);
	}
}
