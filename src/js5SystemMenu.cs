/*
 * Backs a settings menu. Slider and toggle callbacks write graphics settings into Unity's
 * QualitySettings or the world, and copy each chosen level to a GR_ field on js5World, while the
 * volume sliders write straight to the world. GetParams does the reverse, reading the current
 * settings back onto controls found by name; it runs when the menu opens and after defaults are
 * restored. Opening and closing set MenuOn on the first-person controller and the flag that
 * IsSystemMenuOpen reports.
 */
using UnityEngine;
using UnityEngine.UI;

using UnityStandardAssets.Characters.FirstPerson;
using UnityStandardAssets.ImageEffects;

public class js5SystemMenu : MonoBehaviour
{
    public js5World _world;
    [SerializeField]
    private js5HUDPanel _HUDPanel;

    [SerializeField]
    private FirstPersonController _FPSC;

    private Slider[] _Sliders;
    private Toggle[] _Toggles;

    private bool _OpenMenu = false;

    public bool IsSystemMenuOpen() { return _OpenMenu; }

    void Start ()
    {
        // Controls are gathered only here, so the name lookups see only the children found at
        // Start.
        _Sliders = GetComponentsInChildren<Slider>();
        _Toggles = GetComponentsInChildren<Toggle>();
    }

    private Slider GetSlider(string name)
    {
        // The first control whose GameObject name matches wins, and no match gives null; GetParams
        // expects each name it uses to exist.
        for( int i = 0; i < _Sliders.Length; i++ ) {
            if( _Sliders[i].name == name ) { return _Sliders[i]; }
        }
        return null;
    }

    private Toggle GetToggle( string name )
    {
        for( int i = 0; i < _Toggles.Length; i++ ) {
            if( _Toggles[i].name == name ) { return _Toggles[i]; }
        }
        return null;
    }

    public void SetAntialias(Slider slider)
    {
        // The slider step maps to the antialias sample count 0, 2, 4 or 8; GetParams maps it back.
        this.Antialias = (int)slider.value == 3 ? 8 : (int)slider.value * 2;
        _world.GR_AntiAliasLevel = this.Antialias;
    }

    public int Antialias
    {
        get { return QualitySettings.antiAliasing;  }
        set { QualitySettings.antiAliasing = value; }
    }

    public void SetTextureQuality(Slider slider)
    {
        // The slider's 0..2 is inverted to masterTextureLimit 2..0, so the right end gives
        // full-size textures and the left end quarter-size ones.
        this.TextureQuality = 2 - (int)(slider.value);
        _world.GR_TextureLevel = this.TextureQuality;
    }

    public int TextureQuality
    {
        get { return QualitySettings.masterTextureLimit;  }
        set { QualitySettings.masterTextureLimit = value; }
    }

    public void SetShadowQuality(Slider slider)
    {
        // A value other than 0, 1 or 2 leaves the resolution unchanged but still copies the
        // current one to the world.
        if(slider.value == 0f) { 
            this.ShadowRes = ShadowResolution.Low;
        } else if( slider.value == 1f) {
            this.ShadowRes = ShadowResolution.Medium;
        } else if( slider.value == 2f) {
            this.ShadowRes = ShadowResolution.High;
        }

        _world.GR_ShadowLevel = this.ShadowRes;
    }

    public ShadowResolution ShadowRes
    {
        get { return QualitySettings.shadowResolution; }
        set { QualitySettings.shadowResolution = value;}
    }

    public void SetObjectMaxCnt(Slider slider)
    {
        // Same mapping as shadows: 0, 1 and 2 become Low, Mid and High, and any other value
        // changes nothing.
        if(slider.value == 0f) {
            this.ObjectMaxCnt = js5World.JSFieldObjectMaxCnt.Low;
        } else if( slider.value == 1f) {
            this.ObjectMaxCnt = js5World.JSFieldObjectMaxCnt.Mid;
        } else if( slider.value == 2f) {
            this.ObjectMaxCnt = js5World.JSFieldObjectMaxCnt.High;
        }
        _world.GR_ViewObjectLevel = this.ObjectMaxCnt;
    }

    public js5World.JSFieldObjectMaxCnt ObjectMaxCnt
    {
        get { return _world.ObjectMaxCnt;  }
        set { _world.ObjectMaxCnt = value; }
    }

    public void SetFPSPrint( Toggle toggle )
    {
        this.FPSPrint = toggle.isOn;
        _world.GR_PrintFPS = this.FPSPrint;
    }

    public bool FPSPrint
    {
        get { return _HUDPanel.PrintFPS; }
        set { _HUDPanel.PrintFPS = value; }
    }

    public void SetMasterVolume(Slider slider)
    {
        // The volume sliders write only to the world, and GetParams reads them back from the same
        // properties.
        _world.MasterVolume = slider.value;
    }

    public void SetVoiceVolume(Slider slider)
    {
        _world.VoiceVolume = slider.value;
    }

    public void SetSEVolume(Slider slider)
    {
        _world.SEVolume = slider.value;
    }

    public void SetEnvVolume(Slider slider)
    {
        _world.EnVolume = slider.value;
    }

    private void GetParams()
    {
        // Example: 8 samples shows as step 3, 4 as 2, 2 as 1, and none as 0.
        GetSlider("Antialias").value = QualitySettings.antiAliasing == 8 ? 3f : QualitySettings.antiAliasing / 2f;
        GetSlider("TextureQuality").value = 2 - (QualitySettings.masterTextureLimit);
        float val = 0f;
        // A resolution other than these three, such as VeryHigh, shows as 0.
        if( QualitySettings.shadowResolution == ShadowResolution.Low ) { val = 0f; }
        else if( QualitySettings.shadowResolution == ShadowResolution.Medium ) { val = 1f;}
        else if( QualitySettings.shadowResolution == ShadowResolution.High) { val = 2f;}
        GetSlider("ShadowQuality").value = val;

        float val2 = 0f;
        if(_world.ObjectMaxCnt == js5World.JSFieldObjectMaxCnt.Low) { val2 = 0f; }
        else if(_world.ObjectMaxCnt == js5World.JSFieldObjectMaxCnt.Mid) { val2 = 1f; }
        else if(_world.ObjectMaxCnt == js5World.JSFieldObjectMaxCnt.High) { val2 = 2f; }
        GetSlider("ObjectCntMax").value = val2;

        GetToggle("FPSToggle").isOn = _HUDPanel.PrintFPS;

        GetSlider("VolumeMaster").value = _world.MasterVolume;
        GetSlider("VolumeVoice").value = _world.VoiceVolume;
        GetSlider("VolumeSE").value = _world.SEVolume;
        GetSlider("VolumeEnv").value = _world.EnVolume;
    }

    public void ResetDefault()
    {
        // The world resets and re-initialises first, so GetParams then shows the restored values.
        _world.ResetPerform();

        _world.InitPerform();
        _world.InitVolume();
        GetParams();
    }

    public void OpenMenu()
    {
        // Refreshes the controls before showing them, so they match the current settings.
        GetParams();
        _FPSC.MenuOn = true;
        _OpenMenu = true;
    }

    public void CloseMenu()
    {
        _FPSC.MenuOn = false;
        _OpenMenu = false;
    }
    
	// Update is called once per frame
	void Update () {
	
	}
}
