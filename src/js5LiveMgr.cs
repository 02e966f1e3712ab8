/*
 * Holds the state of one creature driven by the js5Root on the same object: life status, vital
 * parameters, costume and hair, face damage, blush, tears, blinking and action counters. Other
 * code changes this state through properties and methods. Each unpaused Update compares every
 * visual field with a cached copy and calls _root's parts, material, morph or emotion components
 * only when a value differs. Start seeds those caches so the first Update applies everything,
 * draws PersonalityValue and registers the creature after a short delay. Unless frozen or dead,
 * Update also runs blinking, damage repair, expressions and the per-second drift of the
 * parameters.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class js5LiveMgr : MonoBehaviour {
	// 2015/10/09 DDNP強制選出防止用
	[SerializeField]
	private float _DDNPTimer = 0f;

	// Fromのスクリプトへの参照
	// -------------------------
	private js5Root	_root;


	// 汚物の性格
	// -------------------------
	public enum JSBehavType {
		弱弱,
		優良,
		糞蟲,
		親, 野良, mukanjou_breath,
	}


	// 汚物のステータス
	// -------------------------
	public enum LiveStat {
		awake, 
		sleep, 
		down, 
		dead, 
		freeze
	}


	/// <summary>
	/// Id returned by _root.RegisterJS; it stays -1 until registration runs in cxCheckAndRegist or
	/// on leaving the frozen state.
	/// </summary>
	[SerializeField]
	private int _JSID = -1;

	/// <summary>
	/// Shown on the child TextMesh through the MyName setter, which is the only path that updates
	/// the label.
	/// </summary>
	[SerializeField]
	private	string	_MyName = string.Empty;
	private	TextMesh	_TextMesh;
	
	/// <summary>
	/// Snapshot written by SetCurrentPosAndRot and read back by GetCurrentPosAndRot.
	/// </summary>
	[SerializeField]
	private Vector3 _CurrentPosition;

	[SerializeField]
	private Quaternion _CurrentRotation;

	/// <summary>
	/// Set by RestoreSettings when a dead creature is restored; the next unfrozen Update consumes
	/// it once to ragdoll the body and show the death face.
	/// </summary>
	private bool _DelayDeadStat = false;

	[SerializeField]
	private float	_LifeTime = 0;

	[SerializeField]
	private LiveStat	_LiveStat;


	[SerializeField]
	private	float	_HitPoints = 100f;

	[SerializeField]
	private	float	_Tired	= 0f;

	[SerializeField]
	private	float	_UnkoTank	= 0f;



	[SerializeField]
	private	bool	_Pancon	= false;

	[SerializeField]
	private float	_PanconLevel = 0f;

	[SerializeField]
	private	bool	_HohoAka	= false;

	[SerializeField]
	private	bool	_Namida	= false;
	

	/// <summary>
	/// Each hair or costume part has a current value and a "Set" ceiling: the current value may
	/// only be lowered to at most the ceiling, and 0 means the part is hidden.
	/// </summary>
	[SerializeField]
	private int _HairFront = 1, _HairFrontSet = 1;

	[SerializeField]
	private int _HairBack = 1, _HairBackSet = 1;

	[SerializeField]
	private int _HairPluckCnt = 0;


	/// <summary>
	/// Each *Base value is the floor that damage repair cannot go below; CreateRandomJS sets it
	/// equal to the starting damage.
	/// </summary>
	[SerializeField]
	private	float	_EyeDamageL	= 0;
	[SerializeField]
	private	float	_EyeDamageLBase	= 0;

	[SerializeField]
	private	float	_EyeDamageR	= 0;
	[SerializeField]
	private	float	_EyeDamageRBase = 0;

	[SerializeField]
	private	float	_CheekDamageL	= 0;
	[SerializeField]
	private	float	_CheekDamageLBase = 0;

	[SerializeField]
	private	float	_CheekDamageR	= 0;
	[SerializeField]
	private	float	_CheekDamageRBase = 0;


	/// <summary>
	/// Last values pushed to the visuals, compared each frame to detect changes; Start sets them to
	/// an opposite bool or -1 so the first Update differs and applies every part.
	/// </summary>
	private	bool	_PanconSave	= false;
	private	bool	_HohoAkaSave	= false;
	private	bool	_NamidaSave	= false;

	private	int		_HairFrontSave = -1;
	private	int		_HairBackSave = -1;

	private	float	_EyeDamageLSave = -1;
	private	float	_EyeDamageRSave = -1;
	private	float	_CheekDamageLSave = -1;
	private	float	_CheekDamageRSave = -1;

	/// <summary>
	/// Pending countdowns queued by CountdownDDNPTimer; CheckDDNP ticks them down and fires one
	/// expired entry per frame.
	/// </summary>
	[SerializeField]
	private List<float>	_DDNPTimerList = new List<float>();

	[SerializeField]
	private JSBehavType _BehavType = JSBehavType.優良;


	[SerializeField]
	private	float	_Danger = 0;

	[SerializeField]
	private	float	_Happy = 0;			// ハッピーパラメータは精神安定の値.


	[SerializeField]
	private bool _Adhoc = false;

	/// <summary>
	/// Serialized but not read or written by any method here.
	/// </summary>
	[SerializeField]
	private int _Balancer = 0;


	[SerializeField]
	private	float	_WithLiveTime = 0;

	[SerializeField]
	private int _Kick = 0;

	[SerializeField]
	private int _Punch = 0;

	[SerializeField]
	private int _Dekopin = 0;

	[SerializeField]
	private int _Hang = 0;

	[SerializeField]
	private int _BallAttack = 0;

	[SerializeField]
	private	int	_HotShower = 0;

	[SerializeField]
	private int _Foods = 0;

	[SerializeField]
	private int _Konpeito = 0;

	[SerializeField]
	private	int	_DDNP = 0;

	[SerializeField]
	private	int	_Flying = 0;

	[SerializeField]
	private	int	_Landing = 0;

	[SerializeField]
	private	int	_Naderi = 0;

	[SerializeField]
	private	int	_GoodShower = 0;

	[SerializeField]
	private	int	_Bag = 0;

	[SerializeField]
	private	int	_Ribbon = 0;


	[SerializeField]
	private	int	_Zukin = 1, _ZukinSet = 1;

	[SerializeField]
	private	int	_Fuku = 1, _FukuSet = 1;

	[SerializeField]
	private	int	_Kutsu = 1, _KutsuSet = 1;

	[SerializeField]
	private int _Pants = 1, _PantsSet = 1;

	[SerializeField]
	private	int	_BagSet = 1;

	[SerializeField]
	private	int	_RibbonSet = 1;



	[SerializeField]
	private string	_ZukinName = "zukin";
	private	int	_ZukinSave = -1;

	[SerializeField]
	private string	_FukuName = "fuku.002";
	private	int	_FukuSave = -1;

	[SerializeField]
	private string	_KutsuName = "kutu";
	private	int	_KutsuSave = -1;

	[SerializeField]
	private string	_PantsName = "pants";
	private	int	_PantsSave = -1;

	[SerializeField]								
	private string	_BagName = "bag";
	private	int	_BagSave = -1;

	[SerializeField]
	private string	_RibbonName = "ribbonHead";
	private	int	_RibbonSave = -1;


	/// <summary>
	/// Derived from _BenkiAreaINOUT by AreaIn and AreaOut, so it stays true while any overlapping
	/// BENKI area is still entered.
	/// </summary>
	[SerializeField]
	private bool _InBenki = false;

	/// <summary>
	/// Count of BENKI areas currently entered; a counter rather than a flag so that leaving one of
	/// two overlapping areas does not clear InBenki.
	/// </summary>
	[SerializeField]
	private int	_BenkiAreaINOUT = 0;


	// 2015/06/23. ここから下、個性の事.
	// ----------------------------------------------
	[SerializeField]
	private float	_PersonalityValue = 0;



	// 2015/07/09 ボックスの中で復活させるな
	// -------------------------
	private	bool	_InBox = false;


	// 2016/02/16 ほおあかの終了時刻.
	// -------------------------
	private	float	_HohoAkaEndTime = 0;


	// 2016/02/16 ダメージ修復処理を緩くするために、時間毎に実行するように.
	// -------------------------
	private	float	_NextDamageRapairTime = 0;
	
	
	// 2016/05/19 まばたき
	// -------------------------
	private	float	_NextMabataki = 0;
	/// <summary>
	/// True while a blink morph is in flight; cleared by cb_MabatakiEnd so Mabataki starts no new
	/// step until the morph reports completion.
	/// </summary>
	private	bool	_Working = false;

	/// <summary>
	/// Bit flags for _MabSide: MabBorth is MabLeft | MabRight, so Mabataki tests each bit on its
	/// own.
	/// </summary>
	public const int	MabNone		= 0;
	public const int	MabLeft		= 1;
	public const int	MabRight	= 2;
	public const int	MabBorth	= 3;

	[SerializeField]
	private float	_MabatakiMax = 100;

	private int	_MabSide = MabBorth;
	
	private	float	_TargetValue = 100f;		// 変化先の値を記録しておく. 0 or 100 
	


	/// <summary>
	/// Scratch pair reused by UpdateParams: each block overwrites both values before using them in
	/// a Lerp by _PersonalityValue.
	/// </summary>
	private float	_StartParam	= 0;
	private float	_EndParam	= 0;
	

	// ##############################################################################################################################

	public void SetCurrentPosAndRot()
	{
		// Pairs with GetCurrentPosAndRot; call this first, or the restore uses the serialized or
		// default values.
		_CurrentPosition = _root._transform.position;
		_CurrentRotation = _root._transform.rotation;
	}
	
	
	// ##############################################################################################################################
	
	public void GetCurrentPosAndRot()
	{
		// While the agent is active its Warp moves the object; otherwise the transform is written
		// directly.
		if (_root._Agent.isActiveAndEnabled)
		{
			_root._Agent.Warp(_CurrentPosition);
		}
		else
		{
			_root._transform.position = _CurrentPosition;
		}
		
		_root._transform.rotation = _CurrentRotation;
	}



	// ---------------------------------------------------------------
	public void RestoreSettings()
	{
		// Assigning the name to itself runs the setter again so the TextMesh shows a name loaded
		// into the field.
		MyName = MyName;
		_root._Sound.SetPitch(PersonalityValue);

		// The ragdoll and death face are not applied here; Update applies them on its next
		// unfrozen frame.
		if (LiveStatValue == LiveStat.dead)
		{
			_DelayDeadStat = true;
		}
	
	}

	// ---------------------------------------------------------------
	public void CreateRandomJS()
	{
		// The integer Range excludes its maximum, so only 弱弱, 優良 and 糞蟲 (values 0 to 2) are drawn;
		// sizeValue is 1 or 2 and costValue is 0, 1 or 2.
		JSBEhav		= (JSBehavType)Random.Range(0, 3);

		int sizeValue = Random.Range(1, 3);
		int costValue = Random.Range(0, 3);
		
		
		int toto;
		
		// 完全防備
		if (costValue == 0 || costValue == 2)
		{
			// Each Set call also sets the current value, so both become sizeValue; costValue 2
			// then strips some parts below.
			toto = sizeValue;
			
			ZukinSet = toto;	Zukin = toto;
			FukuSet = toto;		Fuku = toto;
			KutsuSet = toto;	Kutsu = toto;
		}
		
		// 素っ裸.
		if (costValue == 1)
		{
			// The ceilings keep their previous value and only the shown part drops to 0.
			Zukin	= 0;
			Fuku	= 0;
			Kutsu	= 0;
		}
		
		// ランダムモード 50% 防備
		if (costValue == 2)
		{
			// Draws of 7, 8 or 9 out of 0 to 9 remove the part, a 3 in 10 chance each.
			if (Random.Range(0, 10) > 6) Zukin = 0;
			if (Random.Range(0, 10) > 6) Fuku = 0;
			if (Random.Range(0, 10) > 6) Kutsu = 0;
		}
		
		// もしかしたら前髪が無いかもしれない
		if (Random.Range(0, 10) < 3) HairBack	= 0;
		// Draws of 0, 1 or 2 give a 3 in 10 chance for each hair part to be absent.
		if (Random.Range(0, 10) < 3) HairFront	= 0;
		
		
		// もしかしたらパンツも無いかもしれない
		// もしくはパンコン
		if (Random.Range(0, 10) > 7 || costValue == 1)
		{
			// PantsSet also zeroes Pants; this happens always for costValue 1 and otherwise on a 2
			// in 10 draw.
			PantsSet = 0;
		}
		else if (JSBEhav != JSBehavType.優良 && Random.Range(0, 10) > 6)
		{
			// AddPanconLevel also sets the Pancon flag and morph, so the soiled pants show.
			AddPanconLevel(Random.Range(1f, 80f));
		}
		
		
		// リボンがついているかもしれない
		Ribbon = 0;
		// Size 2 gives a 1 in 6 chance of a ribbon, size 1 a 1 in 12 chance; the style is 1 or 2.
		if (sizeValue == 2)
		{
			if (Random.Range(0, 6) == 5)
			{
				// Ribbon is assigned before RibbonSet, so a value of 2 over a ceiling of 1 is
				// rejected, but the next line sets both anyway.
				toto = Random.Range(1, 3);
				Ribbon		= toto; 
				RibbonSet	= toto;
			}
		}
		else if (Random.Range(0, 12) == 5)
		{
			toto = Random.Range(1, 3);
			Ribbon 		= toto;
			RibbonSet	= toto;
		}
		
		
		// かばんを持っているかもしれない
		Bag	= 0;
		// Same odds as the ribbon: 1 in 6 for size 2, 1 in 12 for size 1, style 1 or 2.
		if (sizeValue == 2)
		{
			if (Random.Range(0, 6) == 2)
			{
				toto = Random.Range(1, 3);
				Bag 		= toto;
				BagSet		= toto;
			}
		}
		else if (Random.Range(0, 12) == 2)
		{
			toto = Random.Range(1, 3);
			Bag			= toto;
			BagSet		= toto;
		}
		
		// HitPoints Maxにはしない
		HitPoints	= Random.Range(70f, 120f);

		// Tired はレンジで
		Tired		= Random.Range(0f, 50f);
		
		// パラメータ初期化
		UnkoTankValue			= Random.Range(0f, 70f);
		
		
		// ダメージ.
		if (costValue != 0)
		{
			// The damage ceiling grows with missing hair. Example: no back hair and no front hair
			// gives 50 + 30 + 20 = 100; with both parts present it stays 50.
			float maxDamage = 50f;

			maxDamage += (HairBack == 0) ? 30f : 0f;
			maxDamage += (HairFront == 0) ? 20f : 0f;

			// Current and base damage start equal, so repair in DamageMorph can never bring a slot
			// below its starting damage.
			_EyeDamageLBase = _EyeDamageL = Random.Range(0, maxDamage);
			_EyeDamageRBase = _EyeDamageR = Random.Range(0, maxDamage);
			
			_CheekDamageLBase	= _CheekDamageL	= Random.Range(0, maxDamage);
			_CheekDamageRBase	= _CheekDamageR	= Random.Range(0, maxDamage);
		}

		// HAPPY 
		Happy		= Random.Range(-30f, 30f);
	}	


	// 汚物ID
	public int JSID
	{
		get { return _JSID; }
		set { _JSID = value; }
	}
	
	// --------------------------------------------------------------
	
	// ここまで生きた時間
	public float LifeTime
	{
		get { return _LifeTime; }
		set { _LifeTime = value; }	
	}
	

	// --------------------------------------------------------------	
	// 汚物の名前.
	// --------------------------------------------------------------
	public string MyName
	{
		get { return _MyName; }
		// _TextMesh is resolved in Start, so this setter needs Start to have run first.
		set { _MyName = value; _TextMesh.text = _MyName;}
	}
	

	// --------------------------------------------------------------	
	// 汚物の現在の状態
	// --------------------------------------------------------------
	public LiveStat LiveStatValue
	{
		get { return _LiveStat; }
		set { _LiveStat = value; }
	}


	// HPの設定(0~200)
	public float HitPoints
	{
		get{ return _HitPoints; }
		// Out-of-range values are clamped, not rejected: assigning 250 stores 200 and assigning -5
		// stores 0.
		set { _HitPoints = Mathf.Clamp(value, 0, 200); }
	}
	

	// 疲れ度(0~100)
	public float Tired
	{
		get { return _Tired; }
		set { _Tired = Mathf.Clamp(value, 0, 100); }
	}
	
	
	// 便意(0 ~ 300)
	public float UnkoTankValue
	{
		get	{ return _UnkoTank;	}
		set { _UnkoTank = Mathf.Clamp(value, 0, 300);}
	}


	// パンコンを履いているか
	public bool Pancon
	{
		get { return _Pancon; }
		set { _Pancon = value; }
	}	


	// パンコンに漏れた漏らした便意の量(0~100)
	public float PanconLevel
	{
		get { return _PanconLevel; }
		set { _PanconLevel = Mathf.Clamp(value, 0, 100); }
	}	

	
	// 表情: ほおあか
	public bool HohoAka
	{
		get { return _HohoAka; }
		set { _HohoAka = value; }
	}

	// 表情: 泣き顔
	public bool Namida
	{
		get { return _Namida; }
		set { _Namida = value; }
	}

	public int HairFront
	{
		get { return _HairFront; }
		// Values above HairFrontSet are silently ignored, so hair can only be reduced or hidden;
		// raising it needs HairFrontSet.
		set { if (value <= _HairFrontSet) _HairFront = value; }
	}

	public int HairFrontSet
	{
		get { return _HairFrontSet; }
		// Sets the ceiling and the current value together, which is how a part is raised or
		// restored.
		set { _HairFrontSet = _HairFront = value; }
	}

	public int HairBack
	{
		get { return _HairBack; }
		set { if (value <= _HairBackSet) _HairBack = value; }
	}

	public int HairBackSet
	{
		get { return _HairBackSet; }
		set { _HairBackSet = _HairBack = value; }
	}

	public int HairPluckCnt
	{
		get { return _HairPluckCnt; }
		set { _HairPluckCnt = value; }
	}


	// ダメージ
	public void SetDamage(float damage)
	{
		// 左目 <- 右目 <- 左チーク <- 右チーク <- （ループ
		int toto = Random.Range(0, 4);
		// A slot already at 100 passes the hit to the next one in the fixed order left eye, right
		// eye, left cheek, right cheek. Each check runs once, so a hit that wraps back to the left
		// eye is not checked again.
		if (toto == 0 && _EyeDamageL >= 100f) { toto = 1; }
		if (toto == 1 && _EyeDamageR >= 100f) { toto = 2; }
		if (toto == 2 && _CheekDamageL >= 100f) { toto = 3; }
		if (toto == 3 && _CheekDamageR >= 100f) { toto = 0; }

		// The clamp keeps each slot between its base and 100; a negative damage lowers a slot, but
		// never below its base.
		if (toto == 0) { _EyeDamageL		+= damage; _EyeDamageL		= Mathf.Clamp(_EyeDamageL, _EyeDamageLBase, 100); }
		if (toto == 1) { _EyeDamageR		+= damage; _EyeDamageR		= Mathf.Clamp(_EyeDamageR, _EyeDamageRBase, 100); }
		if (toto == 2) { _CheekDamageL	+= damage; _CheekDamageL	= Mathf.Clamp(_CheekDamageL, _CheekDamageLBase, 100); }
		if (toto == 3) { _CheekDamageR	+= damage; _CheekDamageR	= Mathf.Clamp(_CheekDamageR, _CheekDamageRBase, 100); }
	
	}
	
	
	// 2015/10/09 DDNP強制選出防止
	public float DDNPTimer
	{
		get { return _DDNPTimer; }
		set { _DDNPTimer = value; }
	}


	// --------------------------------------------------------------
	// とうこう分 = 命の危機度
	// --------------------------------------------------------------
	public float Danger
	{
		get	{ return _Danger; }
		set	{ _Danger = Mathf.Clamp(value, 0, 100); }
	}
	
	
	// --------------------------------------------------------------
	// おなかいっぱい度が低いと、一緒にいると減っていく
	// --------------------------------------------------------------
	public float Happy
	{
		get	{ return _Happy; }
		set	{ _Happy = Mathf.Clamp(value, -100, 100); }
	}
	



	// --------------------------------------------------------------
	// 汚物の性格
	// --------------------------------------------------------------	
	public JSBehavType JSBEhav
	{
		get { return _BehavType; }
		set { _BehavType = value; }
	}	

	
	// 一緒に居る時間を強制的に設定する（処刑の罰のみ）
	public float SetLiveTime
	{
		get { return _WithLiveTime; }
		set { _WithLiveTime = value; }
	}
	
	public int AddKick
	{
		get { return _Kick; }
		// The assigned value is ignored; any assignment adds one to the counter, and the getter
		// returns the running count. The Add* properties below work the same way.
		set { _Kick ++; }
	}
	
	public int AddPunch
	{
		get { return _Punch; }
		set { _Punch ++; }
	}
	
	public int AddDekopin
	{
		get { return _Dekopin; }
		set { _Dekopin ++; }
	}
	
	public int AddHang
	{
		get { return _Hang; }
		set { _Hang ++; }
	}
	
	public int AddBallAttack
	{
		get { return _BallAttack; }
		set { _BallAttack ++; }
	}
	
	public int AddFoods
	{
		get { return _Foods;	}
		set { _Foods ++; }	
	}
	
	public int AddKonpeito
	{
		get { return _Konpeito;	}
		set { _Konpeito ++; }	
	}
	
	public int AddDDNP
	{
		get { return _DDNP;	}
		set { _DDNP ++; }	
	}
	
	public int AddFlying
	{
		get { return _Flying;	}
		set { _Flying ++; }	
	}
	
	
	
	public int AddLanding
	{
		get { return _Landing;	}
		set { _Landing ++; }	
	}
	
	
	public int Zukin
	{
		get { return _Zukin; }
		set { if (value <= _ZukinSet) _Zukin = value; }
	}

	public int ZukinSet
	{
		get { return _ZukinSet; }
		set { _ZukinSet = _Zukin = value; }
	}

	public int Fuku
	{
		get { return _Fuku; }
		set { if (value <= _FukuSet) _Fuku = value; }
	}

	public int FukuSet
	{
		get { return _FukuSet; }
		set { _FukuSet = _Fuku = value; }
	}

	public int Kutsu
	{
		get { return _Kutsu; }
		set { if (value <= _KutsuSet) _Kutsu = value; }
	}

	public int KutsuSet
	{
		get { return _KutsuSet; }
		set { _KutsuSet = _Kutsu = value; }
	}

	public int Pants
	{
		get { return _Pants; }
		set { if (value <= _PantsSet) _Pants = value; }
	}
	
	public int PantsSet
	{
		get { return _PantsSet; }
		set { _PantsSet = _Pants	= value; }
	}
	

	public int Bag
	{
		get { return _Bag; }
		set { if (value <= _BagSet) _Bag = value; }
	}
	
	public int BagSet
	{
		get { return _BagSet; }
		set { _BagSet = _Bag = value; }
	}
	
	public int Ribbon
	{
		get { return _Ribbon; }
		set { if (value <= _RibbonSet) _Ribbon = value; }
	}

	public int RibbonSet
	{
		get { return _RibbonSet; }
		set { _RibbonSet = _Ribbon = value; }
	}
	

	// 2014/03/31 便器のエリアに入っているか設定	
	public bool InBenki
	{
		get { return _InBenki; }
		set { _InBenki = value; }
	}

	
	// ----------------------------------------------------------------------------------------------
	// 汚物が生きた時間をまとめて返す（時間 分 秒）
	// ----------------------------------------------------------------------------------------------
	public string LifeTimePrint()
	{
		string	ret = string.Empty;
		
		// Splits seconds into hours, minutes and seconds. Example: 3725 s gives p1 = 1, p2 = 62 %
		// 60 = 2, p3 = 5, so "1時間 2分 5秒"; 45 s gives only "45秒".
		int		p1 = (int)(_LifeTime / 3600);
		int		p2 = (int)(_LifeTime / 60) % 60;
		int		p3 = (int)(_LifeTime % 60);
		
		if (p1 > 0) ret += p1.ToString() + "時間 ";	// 2016/02/01 1時間以上生きてないと入らないようにした
		if (p2 > 0) ret += p2.ToString() + "分 ";
		ret += p3.ToString() + "秒";
		
		return ret;
	}

	
	// エリアに入ったら
	// ----------------------------------------------------------------------------------------------
	public void AreaIn(string area)
	{
		// Only the "BENKI" name is counted; other area names leave the counter unchanged.
		if (area == "BENKI") _BenkiAreaINOUT ++;

		if (_BenkiAreaINOUT > 0) _InBenki = true;
	}
	
	
	// エリアから出たら
	// ----------------------------------------------------------------------------------------------
	public void AreaOut(string area)
	{
		// The clamp keeps the counter from going below 0 when exits outnumber entries.
		if (area == "BENKI") _BenkiAreaINOUT = Mathf.Clamp(_BenkiAreaINOUT - 1, 0, int.MaxValue);

		if (_BenkiAreaINOUT == 0) _InBenki = false;
	}
	
	
	
	// Personality value
	// ------------------------------------------------------------
	public float PersonalityValue
	{
		get { return _PersonalityValue; }
	}




	// 初期設定
	// ------------------------------------------------------------
	void Start ()
	{
		// The root is looked up on the same object; nearly every other method uses _root, so they
		// can only run after Start.
		_root		= GetComponent<js5Root>();
		_TextMesh	= GetComponentInChildren<TextMesh>();

		// Cached values are set opposite or to -1 so the first Update sees a change and applies
		// tears, pants, hair, costume and damage morphs.
		_NamidaSave		= !_Namida;
		_PanconSave		= !_Pancon;
		_HairFrontSave	= _HairBackSave	= -1;
		_ZukinSave	= _FukuSave = _KutsuSave = _PantsSave = _BagSave = _RibbonSave = -1;
		_EyeDamageLSave	= _EyeDamageRSave = _CheekDamageLSave = _CheekDamageRSave = -1;

		// Draws 0 to 10, giving PersonalityValue 0.0 to 1.0 in steps of 0.1; it is the Lerp factor
		// in UpdateParams and the sound pitch in RestoreSettings.
		int toto = Random.Range(0, 11);
		_PersonalityValue = toto / 10f;
		
		StartCoroutine(cxCheckAndRegist());
	}


	// 毎フレームの更新
	// ------------------------------------------------------------
	void Update ()
	{
		if (_root.RootPause) return;

		// Costume, hair and material run before the freeze and death checks, so parts change even
		// on frozen or dead creatures.
		SelectCostume();
		SelectHair();
		SelectMaterial();

		// Freeze returns before CheckDDNP, so pending DDNP countdowns do not tick while frozen.
		if (LiveStatValue == LiveStat.freeze)
		{
			_root._Face.SetFaceType(js5Face.JsFacePreset.かわいい眠り);
			return;
		}

		CheckDDNP();

		// The deferred death runs here on the first unfrozen frame, once the components on _root
		// are available.
		if (_DelayDeadStat)
		{
			_root._Ghost.AutoRecover = false;
			_root._Ghost.Ragdoll(true, false);
			_root._Face.SetFaceType(js5Face.JsFacePreset.デス);
			_DelayDeadStat = false;
		}

		// Dead creatures skip blinking, damage repair, expressions and parameter drift.
		if (LiveStatValue == LiveStat.dead)
		{
			_root._Emotion.SetDeathEye();
			return;
		}

		Mabataki();
		DamageMorph();
		AddExpression();
		UpdateParams();
	}


	// 汚物登録処理
	// ------------------------------------------------------------
	IEnumerator cxCheckAndRegist()
	{
		// Waits one frame and then 0.1 s, which gives SetLiveStatFreeze(true) a window to mark the
		// creature as boxed before it is registered.
		yield return null;
		yield return new WaitForSeconds(0.1f);

		if (!_InBox)
		{
			// A dead creature stays dead; any other status becomes awake here.
			if (LiveStatValue != LiveStat.dead) LiveStatValue = LiveStat.awake;	// 2016/03/07 変更: 死亡時にここで復活してしまうのを防止.
			_JSID = _root.RegisterJS();
		}
	}


	// ---------------------------------------------------------------
	public js5World.GameField GetMyField(bool immediate = false)
	{		
		// With immediate, the field is looked up by the current position; otherwise the sensor's
		// last known area is returned.
		if (immediate)
		{
			return _root._World.GetField(_root._transform.position);
		}
		else
		{
			return _root._Sensor.MyArea;
		}
	}

	// ---------------------------------------------------------------
	public void SetLiveStatFreeze(bool sw)
	{
		// Freezing marks the creature as boxed, disables root physics and removes the tags.
		if (sw) 
		{
			_InBox = true;

			if (LiveStatValue != LiveStat.freeze) LiveStatValue = LiveStat.freeze;
			_root._Ghost.SetRootPhysics(false);
			SetJSTag(false);
		}
		else if (!sw && LiveStatValue == LiveStat.freeze)
		{
			// Unfreezing only acts if the status is freeze; it restores tags and physics, wakes
			// the creature and registers it again, which replaces _JSID with a new id.
			SetJSTag(true);
			_root._Ghost.SetRootPhysics(true);
			LiveStatValue = LiveStat.awake;
			_JSID = _root.RegisterJS();
			_InBox = false;
		}
	}


	// ---------------------------------------
	// リストボックスで凍結した時とかに戻す
	// ----------------------------------------
	private void SetJSTag(bool sw)
	{
		// The root object and its "hips" bone always get the same tag, "JISSOU" when active and
		// "Untagged" when frozen.
		if (sw)
		{
			_root.gameObject.tag = "JISSOU";
			_root._Bone.GetBone("hips").go.tag = "JISSOU";
		}
		else
		{
			_root.gameObject.tag = "Untagged";
			_root._Bone.GetBone("hips").go.tag = "Untagged";			
		}
	}


	// ---------------------------------------------------------------
	public void CountdownDDNPTimer()
	{
		// Each call queues an independent countdown with the current _DDNPTimer value and resets
		// that timer to 0.
		_DDNPTimerList.Add(_DDNPTimer);
		_DDNPTimer = 0;
	}

	// ---------------------------------------------------------------
	private void CheckDDNP()
	{
		// First every countdown is ticked by the frame time, then at most one expired entry is
		// fired and removed, so several expired entries fire on successive frames.
		for (int i = 0; i < _DDNPTimerList.Count; i++)
		{
			float	ddnpTimer = _DDNPTimerList[i];
			ddnpTimer -= Time.deltaTime;
			_DDNPTimerList[i] = ddnpTimer;
		}

		for (int i = 0; i < _DDNPTimerList.Count; i++)
		{
			if (_DDNPTimerList[i] < 0)
			{
				StartCoroutine(cxDDNPFire());
				_DDNPTimerList.RemoveAt(i);
				break;
			}
		}
	}

	// ---------------------------------------------------------------
	IEnumerator cxDDNPFire()
	{		
		// Retries _root._UM.DDNP() once per frame until it returns true.
		while (!_root._UM.DDNP())	
		{
			yield return null;
		}
		yield break;
	}


	// ---------------------------------------------------------------
	IEnumerator cxSetHohoAka(bool sw, float endTime = 0, float startDelay = 0)
	{
		// After the delay the flag is set; a nonzero endTime becomes an absolute expiry time that
		// AddExpression checks.
		yield return new WaitForSeconds(startDelay);

		_HohoAka = sw;

		if (endTime == 0) yield break;

		_HohoAkaEndTime = Time.time + endTime;
	}


	public void SetHohoAka(bool sw, float endTime = 0, float startDelay = 0)
	{
		// Compares with the current flag, so while a delayed change is still waiting, another call
		// can start a second coroutine.
		if (_HohoAka == sw) return;

		StartCoroutine(cxSetHohoAka(sw, endTime, startDelay));		
	}


	// ---------------------------------------------------------------
	private void AddExpression()
	{
		// A change is pushed to the emotion component first. Expiry is checked only on frames with
		// no pending change. Example: SetHohoAka(true, 3) at t = 10 turns blush on and sets the
		// end to 13, and the first frame after 13 clears it.
		if (_HohoAkaSave != _HohoAka)
		{
			_root._Emotion.HohoAka(_HohoAka);
			_HohoAkaSave = _HohoAka;
		}
		else if (_HohoAkaEndTime < Time.time)
		{
			_HohoAkaSave = _HohoAka = false;
			_root._Emotion.HohoAka(false);
			// An infinite end time keeps the expiry branch from firing again until a new end time
			// is set.
			_HohoAkaEndTime = Mathf.Infinity;
		}


		if (_NamidaSave != _Namida)
		{
			_root._Emotion.Namida(_Namida);
			_NamidaSave = _Namida;
		}
	}



	// ---------------------------------------------------------------
	private void DamageMorph()
	{
		bool	updateAza = false;
		// Changed damage values go to the body morphs and the face bruise with speed 1, and each
		// is divided by 100 to give the 0 to 1 range.
		if (_EyeDamageLSave != _EyeDamageL)		{ _root._Morph.SetMorphTarget("body",	"blow_Dam.L",	_EyeDamageL, 		1, null);	_EyeDamageLSave		= _EyeDamageL;	updateAza = true;}
		if (_EyeDamageRSave != _EyeDamageR)		{ _root._Morph.SetMorphTarget("body",	"blow_Dam.R",	_EyeDamageR, 		1, null);	_EyeDamageRSave		= _EyeDamageR;	updateAza = true;}
		if (_CheekDamageLSave != _CheekDamageL)	{ _root._Morph.SetMorphTarget("body",	"cheek_Dam.L",	_CheekDamageL,	1, null);	_CheekDamageLSave	= _CheekDamageL;updateAza = true;}
		if (_CheekDamageRSave != _CheekDamageR)	{ _root._Morph.SetMorphTarget("body",	"cheek_Dam.R",	_CheekDamageR,	1, null);	_CheekDamageRSave	= _CheekDamageR;updateAza = true;}
		if (updateAza) _root._Emotion.FaceAza(_EyeDamageL / 100f, _EyeDamageR / 100f, _CheekDamageL / 100f, _CheekDamageR / 100f);


		// --- 2016/02/16 2秒ごとに、動こうが動かなかろうが回復します ---
		if (_NextDamageRapairTime < Time.time)
		{
			// Repair per 2-second tick depends on behaviour: 優良 1, 弱弱 0.05, 糞蟲 0.5, others 0.
			// Happy/200 is added and the total is clamped to 0 to 3. Example: 優良 with Happy 40
			// repairs 1.2; 弱弱 with Happy -30 gives -0.1, clamped to 0, so no repair.
			float toto = 0;
			if (JSBEhav == JSBehavType.優良) toto = 1f;
			if (JSBEhav == JSBehavType.弱弱) toto = 0.05f;
			if (JSBEhav == JSBehavType.糞蟲) toto = 0.5f;
	
			toto = Mathf.Clamp(toto + (Happy / 200f), 0, 3);

			bool	updateDamageAza = false;
			// Any slot above 0 is lowered, clamped to its base and re-sent. A slot whose base is
			// above 0 is re-sent on every tick even when it can go no lower. Eye morphs use speed
			// 0.1 and cheek morphs speed 1.
			if (_EyeDamageL > 0)	{ _EyeDamageL -= toto;	_EyeDamageL = Mathf.Clamp(_EyeDamageL, _EyeDamageLBase, 100);	_root._Morph.SetMorphTarget("body",	"blow_Dam.L",	_EyeDamageL, 		0.1f, null);	_EyeDamageLSave		= _EyeDamageL;	updateDamageAza = true;}
			if (_EyeDamageR > 0)	{ _EyeDamageR -= toto;	_EyeDamageR = Mathf.Clamp(_EyeDamageR, _EyeDamageRBase, 100);	_root._Morph.SetMorphTarget("body",	"blow_Dam.R",	_EyeDamageR, 		0.1f, null);	_EyeDamageRSave		= _EyeDamageR;	updateDamageAza = true;}
			if (_CheekDamageL > 0)	{ _CheekDamageL -= toto; _CheekDamageL = Mathf.Clamp(_CheekDamageL, _CheekDamageLBase, 100);	_root._Morph.SetMorphTarget("body",	"cheek_Dam.L",	_CheekDamageL, 	1, null);	_CheekDamageLSave	= _CheekDamageL;updateDamageAza = true;}
			if (_CheekDamageR > 0)	{ _CheekDamageR -= toto; _CheekDamageR = Mathf.Clamp(_CheekDamageR, _CheekDamageRBase, 100);	_root._Morph.SetMorphTarget("body",	"cheek_Dam.R",	_CheekDamageR, 	1, null);	_CheekDamageRSave	= _CheekDamageR;updateDamageAza = true;}
			if (updateDamageAza)	_root._Emotion.FaceAza(_EyeDamageL / 100f, _EyeDamageR / 100f, _CheekDamageL / 100f, _CheekDamageR / 100f);
	
			_NextDamageRapairTime = Time.time + 2f;
		}
	}


	// パンコンを戻す
	// ------------------------------------------------------------
	public void ResetPancon()
	{
		// Subtracting 100 always brings the level to 0, whatever it was.
		AddPanconLevel(-100);
	}
	
	
	// パンコン量を変える
	// ------------------------------------------------------------
	public void AddPanconLevel(float value)
	{
		float 	_excessValue		= Mathf.Clamp(_PanconLevel + value, 0, 100);
		// The morph speed scales with the size of the change: 0.5 / (100 / |delta|) = 0.005 ×
		// |delta|. Example: going from 20 to 100 gives delta 80 and speed 0.4.
		float	_morphSpeed			= 0.5f / (100f / Mathf.Abs(_excessValue - _PanconLevel));
		
		_root._Morph.SetMorphTarget("pants.Pancon", "Pancon", _excessValue, _morphSpeed, null);	// 2016/01/10 速度調整しすぎて切ないのでちょっと調整.
		_PanconLevel = _excessValue;

		if (!_Pancon)	_Pancon = true;	// 2015/11/14 ちょこっと漏らしても、見た目上はパンコンにしよう
	}


	// ------------------------------------------------------------
	private void SelectMaterial()
	{
	}

 
	// ------------------------------------------------------------
	private void SelectHair()
	{
		// 髪型生存判定
		if (_HairFrontSave != _HairFront)
		{
			// Front and back hair are only toggled on or off; unlike the costume parts, no
			// material index is applied.
			if (_HairFront == 0)
			{
				_root._Parts.SetActive("hair", false);
			}
			else 
			{
				_root._Parts.SetActive("hair", true);
			}
			_HairFrontSave = _HairFront;
		}

		if (_HairBackSave != _HairBack)
		{
			if (_HairBack == 0)
			{
				_root._Parts.SetActive("back_hair", false);
			}
			else
			{
				_root._Parts.SetActive("back_hair", true);
			}
			_HairBackSave = _HairBack;
		}
	}

	
	// ------------------------------------------------------------
	private void SelectCostume()
	{
		// For each costume part, 0 hides it and any value n shows it with material index n - 1, so
		// style 1 uses material 0. Each part is touched only when it differs from its cached
		// value.
		if (_ZukinSave != _Zukin)
		{
			if (_Zukin == 0)
			{
				_root._Parts.SetActive(_ZukinName, false);
			}
			else
			{
				_root._Mat.ChangeMaterial(_ZukinName, _Zukin - 1);
				_root._Parts.SetActive(_ZukinName, true);
			}
			_ZukinSave = _Zukin;
		}
		
		if (_FukuSave != _Fuku)
		{
			if (_Fuku == 0)
			{
				_root._Parts.SetActive(_FukuName, false);
			}
			else
			{
				_root._Mat.ChangeMaterial(_FukuName, _Fuku - 1);
				_root._Parts.SetActive(_FukuName, true);
			}
			_FukuSave = _Fuku;
		}
		
		if (_KutsuSave != _Kutsu)
		{
			if (_Kutsu == 0)
			{
				_root._Parts.SetActive(_KutsuName, false);
			}
			else
			{
				_root._Mat.ChangeMaterial(_KutsuName, _Kutsu - 1);
				_root._Parts.SetActive(_KutsuName, true);
			}
			_KutsuSave = _Kutsu;
		}
		
		// Pants have two meshes, Normal and Pancon, and at most one is shown; they are rechecked
		// when either the pants value or the Pancon flag changes.
		if (_PantsSave != _Pants || _PanconSave != _Pancon)
		{
			// パンツの有無判定
			if (_Pants == 0)
			{
				_root._Parts.SetActive(_PantsName + ".Normal", false);
				_root._Parts.SetActive(_PantsName + ".Pancon", false);
			}
			else
			{
				if (_Pancon)
				{
					_root._Mat.ChangeMaterial(_PantsName + ".Pancon",	_Pants - 1);
					_root._Parts.SetActive(_PantsName + ".Normal", 		false);
					_root._Parts.SetActive(_PantsName + ".Pancon", 		true);
				}
				else
				{
					_root._Mat.ChangeMaterial(_PantsName + ".Normal",	_Pants - 1);
					_root._Parts.SetActive(_PantsName + ".Normal", 		true);
					_root._Parts.SetActive(_PantsName + ".Pancon", 		false);
				}

			}
			
			_PanconSave = _Pancon;
			_PantsSave = _Pants;
		}
		
		
		if (_BagSave != _Bag)
		{
			if (_Bag == 0)
			{
				_root._Parts.SetActive(_BagName, false);
				_root._Parts.SetActive(_BagName + "_rope", false);
			}
			else
			{
				// The bag and its rope share the same material index and are shown or hidden
				// together.
				_root._Mat.ChangeMaterial(_BagName, _Bag - 1);
				_root._Parts.SetActive(_BagName, true);
				_root._Mat.ChangeMaterial(_BagName + "_rope", _Bag - 1);
				_root._Parts.SetActive(_BagName + "_rope", true);
			}
			_BagSave = _Bag;
		}
		
		if (_RibbonSave != _Ribbon)
		{
			if (_Ribbon == 0)
			{
				_root._Parts.SetActive(_RibbonName, false);
			}
			else
			{
				_root._Mat.ChangeMaterial(_RibbonName, _Ribbon - 1);
				_root._Parts.SetActive(_RibbonName, true);
			}
			_RibbonSave = _Ribbon;
		}
	}
	

	
	// まばたき最大開き具合
	// ------------------------------------------------------------
	public void MabatakiMax(float value)
	{
		// Clamped to 0 to 100; a value of 0 stops Mabataki from starting any blink.
		_MabatakiMax = Mathf.Clamp(value, 0, 100);
	}


	// ---------------------------------------------------------------
	// まばたき
	private void Mabataki()
	{
		if (_MabatakiMax == 0) return;
	
		if (_NextMabataki < Time.time && !_Working)
		{
			// Each blink is two steps: close to min(100, _MabatakiMax), then open to 0.
			// _TargetValue flips between 100 and 0 after each step. Example: with a max of 60, the
			// eyes close to 60.
			if (_MabSide == MabNone) return;

			if ((_MabSide & MabLeft) == MabLeft) _root._Morph.SetMorphTarget("body", "eye_Close.L", Mathf.Clamp(_TargetValue, 0, _MabatakiMax), 0.2f, cb_MabatakiEnd);
			if ((_MabSide & MabRight) == MabRight) _root._Morph.SetMorphTarget("body", "eye_Close.R", Mathf.Clamp(_TargetValue, 0, _MabatakiMax), 0.2f, cb_MabatakiEnd);

			_TargetValue = 100f - _TargetValue;
	
			_Working = true;

			// After a close step the open step is due at once, but it starts only when
			// cb_MabatakiEnd clears _Working. After an open step there is a 1 in 5 chance of a
			// quick repeat after 0.15 s; otherwise the next blink comes 3 to 5 s later.
			if (_TargetValue == 0)
			{
				_NextMabataki = Time.time;
			}
			else if (Random.Range(0, 5) == 2)
			{	// 瞬間復活
				_NextMabataki = Time.time + 0.15f;
			}
			else
			{
				_NextMabataki = Time.time + Random.Range(3f, 5f);
			}

		}
	}
	
	// ----------------------------------------------------------------
	public void cb_MabatakiEnd(string morphName)
	{
		// Both eye morphs register this callback; whichever finishes first clears _Working.
		_Working = false;
	}
		

	// ----------------------------------------------------------------------------------------------
	// パラメータを更新
	// ----------------------------------------------------------------------------------------------
	private void UpdateParams()
	{
		LifeTime += Time.deltaTime;

		// 2016/02/25 世界の記録更新記録. 値は使ってない.
		if (_root._World.GR_MaxLivingJSTime < LifeTime) _root._World.GR_MaxLivingJSTime = LifeTime;

		// Keeps the time-together value in step with LifeTime every frame.
		SetLiveTime = LifeTime;
		
		// キチガイ度のパラメーターは時系列で増減する
		// ----------------------------------------------
		if (JSBEhav == JSBehavType.優良)		{ _StartParam = 0.2f;		_EndParam = 0.4f; }
		if (JSBEhav == JSBehavType.弱弱)		{ _StartParam = 0.01f;	_EndParam = 0.02f; }
		if (JSBEhav == JSBehavType.糞蟲)		{ _StartParam = 0.05f;	_EndParam = 0.1f; }
		
		// The per-second rate is interpolated by personality. Example: 優良 with PersonalityValue
		// 0.5 lowers Danger by Lerp(0.2, 0.4, 0.5) = 0.3 per second, and the setter stops it at 0.
		Danger -= Time.deltaTime * Mathf.Lerp(_StartParam, _EndParam, _PersonalityValue);
	
		// ハッピー度（精神安定度）		
		// ----------------------------------------------
		if (JSBEhav == JSBehavType.優良)		{ _StartParam = 0.1f;	_EndParam = 0.25f; }
		if (JSBEhav == JSBehavType.弱弱)		{ _StartParam = 0.6f;	_EndParam = 2f; }
		if (JSBEhav == JSBehavType.糞蟲)		{ _StartParam = 0.26f;	_EndParam = 0.5f; }

		// Happy falls at half the interpolated rate. Example: 弱弱 with personality 1.0 loses 2 ×
		// 0.5 = 1 per second, down to the setter's floor of -100.
		Happy -= Time.deltaTime * Mathf.Lerp(_StartParam, _EndParam, _PersonalityValue) * 0.5f;	// 2016/05/21 半分にして様子見
		
		// 一緒に居る生命体のヒットポイント.
		// ----------------------------------------------
		if (JSBEhav == JSBehavType.優良)		{ _StartParam = 0.05f;	_EndParam = 0.15f; }
		if (JSBEhav == JSBehavType.弱弱)		{ _StartParam = 0.15f;	_EndParam = 0.25f; }
		if (JSBEhav == JSBehavType.糞蟲)		{ _StartParam = 0.05f;	_EndParam = 0.15f; }
		
		// The sleep factor cuts HP loss to a tenth; every other status drains at the full rate.
		HitPoints -= Time.deltaTime * Mathf.Lerp(_StartParam, _EndParam, _PersonalityValue)
		             * (LiveStatValue == LiveStat.sleep ? 0.1f : 1);	// 寝ているとマイナス HP が0.1される
		
		
		// 疲れる度
		// ----------------------------------------------
		if (LiveStatValue != LiveStat.sleep)
		{	// 寝てたらつかれない
			if (JSBEhav == JSBehavType.優良)		{ _StartParam = 0.5f;	_EndParam = 1.5f; }
			if (JSBEhav == JSBehavType.弱弱)		{ _StartParam = 2.5f;	_EndParam = 3.5f; }
			if (JSBEhav == JSBehavType.糞蟲)		{ _StartParam = 0.1f;	_EndParam = 0.5f; }
			
			// The factor |Happy - 100| / 200 ties fatigue to unhappiness: Happy 100 gives 0, Happy
			// 0 gives 0.5, Happy -100 gives 1. Example: 優良 with personality 0.5 and Happy 0 tires
			// by 1.0 × 0.5 = 0.5 per second.
			Tired += Time.deltaTime * Mathf.Lerp(_StartParam, _EndParam, _PersonalityValue) * Mathf.Abs(Happy - 100) / 200f;
		}
		
		// ウンコできる量の増減は値が高ければ高いほど増えていく
		// ----------------------------------------------
		if (JSBEhav == JSBehavType.優良)		{ _StartParam = 0.8f;	_EndParam = 1f; }
		if (JSBEhav == JSBehavType.弱弱)		{ _StartParam = 0.5f;	_EndParam = 0.8f; }
		if (JSBEhav == JSBehavType.糞蟲)		{ _StartParam = 1.5f;	_EndParam = 2f; }
		
		// The value only rises here and is capped at 300 by the setter. Example: 糞蟲 with
		// personality 0.5 gains 1.75 per second, reaching the cap from 0 in about 171 seconds.
		UnkoTankValue += Time.deltaTime * Mathf.Lerp(_StartParam, _EndParam, _PersonalityValue);
	}	

}
