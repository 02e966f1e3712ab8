using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Title panel: shows or hides the title, the buttons and the loading indicator, and fades the
/// panel's graphics (the screen cover) toward a target alpha.
/// </summary>
public class TitleController : MonoBehaviour {

    [SerializeField]
    GameObject _Title;
    [SerializeField]
    GameObject _Buttons;
    [SerializeField]
    GameObject _NowLoading;

    // Alpha change per second, so a full fade takes 1 / _FadeSpeed seconds.
    [SerializeField]
    float _FadeSpeed = 2f;
    [SerializeField]
    float _Alpha = 1f;

    private float _TargetAlpha = 1f;

    public bool TitlePrint { get { return _Title.activeSelf; } }

    void Update()
    {
        if (_Alpha == _TargetAlpha)
        {
            return;
        }
        _Alpha = Mathf.MoveTowards(_Alpha, _TargetAlpha, _FadeSpeed * Time.deltaTime);
        ApplyAlpha();
    }

    // Every graphic under the panel, hidden ones too, so parts shown later carry the same alpha.
    private void ApplyAlpha()
    {
        foreach (Graphic g in GetComponentsInChildren<Graphic>(true))
        {
            Color c = g.color;
            c.a = _Alpha;
            g.color = c;
        }
    }

    public void PrintTitle(bool sw)
    {
        _Title.SetActive(sw);
    }

    public void PrintButtons(bool sw)
    {
        _Buttons.SetActive(sw);
    }

    public void NowLoading(bool sw)
    {
        _NowLoading.SetActive(sw);
    }

    public void SetAlpha(float alpha)
    {
        _TargetAlpha = alpha;
    }

    public void SetAlphaDirect(float alpha)
    {
        _TargetAlpha = _Alpha = alpha;
        ApplyAlpha();
    }

    /// <summary>
    /// The fade as a coroutine: it ends once the panel has reached the target.
    /// </summary>
    public IEnumerator cxSetAlpha(float alpha)
    {
        SetAlpha(alpha);
        while (_Alpha != _TargetAlpha)
        {
            yield return null;
        }
    }
}
