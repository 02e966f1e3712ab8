using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Throw-power gauge: a filled image whose fill and colour follow the level (0 to 1).
/// </summary>
public class GageScript : MonoBehaviour {

    [SerializeField]
    Image _Gage;
    [SerializeField]
    Color _EmptyColor = Color.green;
    [SerializeField]
    Color _FullColor = Color.red;

    public bool GageEnabled
    {
        get { return _Gage.gameObject.activeSelf; }
        set { _Gage.gameObject.SetActive(value); }
    }

    public void ResetGageValue()
    {
        SetColorGage(0f);
    }

    public void SetColorGage(float level)
    {
        level = Mathf.Clamp01(level);
        _Gage.fillAmount = level;
        _Gage.color = Color.Lerp(_EmptyColor, _FullColor, level);
    }
}
