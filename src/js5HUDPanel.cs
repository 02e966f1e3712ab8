/*
 * Drives the on-screen HUD: a radial pie menu steered by mouse movement, a lift menu that slides
 * in from the side, a queued info banner, a blinking lock-on label, an FPS counter, special-menu
 * text, and the name-entry and end dialogs. Start finds scene objects by name, builds the pie slot
 * table from child images, hides the panels and registers Return and Escape handlers with
 * js5PlayerInput. Animations run as coroutines; stored enumerators and running flags stop an open
 * and a close animation from running together. Update rebuilds the special-menu text every frame
 * from the key list that PrintSpecialMenu refreshes.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityStandardAssets.Characters.FirstPerson;

public class js5HUDPanel : MonoBehaviour
{
    [SerializeField] FirstPersonController _FPSC;
    [SerializeField] js5World _world;


	[SerializeField] private Text _FPSText;
	[SerializeField] private Text _SpecialMenuText;
	[SerializeField] private RectTransform _Pie;
	[SerializeField] private RectTransform _EndDialog;
	[SerializeField] private bool _PrintFps;
	[SerializeField] private bool _PrintPie;
	[SerializeField] private bool _PrintEndDialog;

	[SerializeField] js5Sound _Sound;

	[SerializeField] private RectTransform _Info;
	[SerializeField] private Text _InfoText;
	[SerializeField] private Text _Lockon;
	[SerializeField] private Text _LiftText;
	[SerializeField] private RectTransform _NameDialog;
	[SerializeField] private UnityEngine.UI.InputField _NameField;
	[SerializeField] private RectTransform _SavingDialog;
	[SerializeField] private RectTransform _LiftMenu;

	private js5PlayerInput _Input;
	private Queue<string> 	_TextData = new Queue<string>();
	private Queue<UnityAction> _Callback = new Queue<UnityAction>();
	private Dictionary<KeyCode, string> _SpecialMenu = new Dictionary<KeyCode, string>();
	private TitleController	_TitleController;
	private js5SystemMenu _SystemMenu;
	private js5Root _jsRoot;

	public bool _OpenNameDialog;

	//--------------
	#region [ 持ち上げメニュー ]
	private bool _OpenLiftMenu = false;
	private IEnumerator _OpenLiftMenuCoroutine;
	private IEnumerator _CloseLiftMenuCoroutine;
	private Vector2 _LiftMenuClosePos;
	private Vector2 _LiftMenuOpenPos;
	private bool _RunOpenLiftMenu = false;
	private bool _RunCloseLiftMenu = false;

	/// <summary>
	/// 初期化：持ち上げメニュー
	/// </summary>
	private void InitLiftMenu()
	{
		_LiftMenuOpenPos = _LiftMenu.anchoredPosition;
		// The closed position is the open one shifted right by the panel width plus 10, so a
		// 200-wide menu sits 210 units right of where it shows.
		_LiftMenuClosePos = _LiftMenuOpenPos + new Vector2(_LiftMenu.rect.width + 10, 0);
		_LiftMenu.anchoredPosition = _LiftMenuClosePos;
	}

	/// <summary>
	/// コルーチン：オープン処理：持ち上げメニュー
	/// </summary>
	/// <returns></returns>
	private IEnumerator czOpenLiftMenu()
	{
		// A second start while one is already running ends at once; PrintLiftText clears this flag
		// when it stops the coroutine early, so the next open is not blocked.
		if(_RunOpenLiftMenu)
		{
			yield break;
		}
		_RunOpenLiftMenu = true;

		float t = 0;
		while(t <= 1f)
		{
			// t grows by three times the frame time, so the slide takes about a third of a second;
			// Vector2.Lerp clamps t, so a last step past 1 lands exactly on the open position.
			t += Time.deltaTime * 3f;
			_LiftMenu.anchoredPosition = Vector2.Lerp(_LiftMenuClosePos, _LiftMenuOpenPos, t);
			yield return null;
		}

		_RunOpenLiftMenu = false;
	}

	/// <summary>
	/// コルーチン：閉じる処理：持ち上げメニュー
	/// </summary>
	/// <returns></returns>
	private IEnumerator czCloseLiftMenu()
	{
		// Same guard as the open animation, cleared by PrintLiftText when it cuts this one short.
		if(_RunCloseLiftMenu)
		{
			yield break;
		}
		_RunCloseLiftMenu = true;


		float t = 0;
		while(t <= 1f)
		{
			t += Time.deltaTime * 3f;
			_LiftMenu.anchoredPosition = Vector2.Lerp(_LiftMenuOpenPos, _LiftMenuClosePos, t);
			yield return null;
		}

		_RunCloseLiftMenu = false;
	}
	#endregion	
	//--------------

	//--------------------------------
	//Unityイベント
	//--------------------------------
    void Start ()
	{
		// Depends on scene objects named GameWorld, TitlePanel and SysPanel, each carrying the
		// listed component.
		_Input = GameObject.Find("GameWorld").GetComponent<js5PlayerInput>();
		_world.RegisterSE(_Sound, true);
		_TitleController = GameObject.Find("TitlePanel").GetComponent<TitleController>();
		_SystemMenu = GameObject.Find("SysPanel").GetComponent<js5SystemMenu>();

		Image[] icons = _Pie.GetComponentsInChildren<Image> ();
		// The slot array is two shorter than the image count, and names M0 to M8 write slots 0 to
		// 8, so at least eleven images must be found under the pie.
		_PieCircle = new PieCircle[icons.Length - 2];
		for (int i = 0; i < icons.Length; i++) {
			switch (icons [i].name) {
				case "Selected":    _Selected = icons [i];    break;
				// Each slot gets a grid cell: upDown is the row (1 up, -1 down) and rightLeft the
				// column (1 right, -1 left); M0 is the centre, M1 straight up, then M2 to M8 go
				// clockwise from up-right to up-left.
				case "M0":    _PieCircle[0].upDown = 0;    _PieCircle[0].rightLeft = 0; _PieCircle[0].icon = icons[i]; break;
				case "M1":    _PieCircle[1].upDown = 1;    _PieCircle[1].rightLeft = 0; _PieCircle[1].icon = icons[i]; break;
				case "M2":    _PieCircle[2].upDown = 1;    _PieCircle[2].rightLeft = 1; _PieCircle[2].icon = icons[i]; break;
				case "M3":    _PieCircle[3].upDown = 0;    _PieCircle[3].rightLeft = 1; _PieCircle[3].icon = icons[i]; break;
				case "M4":    _PieCircle[4].upDown = -1;    _PieCircle[4].rightLeft = 1; _PieCircle[4].icon = icons[i]; break;
				case "M5":    _PieCircle[5].upDown = -1;    _PieCircle[5].rightLeft = 0; _PieCircle[5].icon = icons[i]; break;
				case "M6":    _PieCircle[6].upDown = -1;    _PieCircle[6].rightLeft = -1;    _PieCircle[6].icon = icons[i]; break;
				case "M7":    _PieCircle[7].upDown = 0;    _PieCircle[7].rightLeft = -1;    _PieCircle[7].icon = icons[i]; break;
				case "M8":    _PieCircle[8].upDown = 1;    _PieCircle[8].rightLeft = -1;    _PieCircle[8].icon = icons[i]; break;
			}
		}

		_Pie.gameObject.SetActive(false);
		_FPSText.gameObject.SetActive (false);
		// Going through the property also locks the cursor, since the end dialog starts hidden.
		PrintEndDialog = false;
		InitLiftMenu();

		PrintSavingDialog(false);
		PrintNameDialog(false);
		InitInfoPanel();
		PrintLockon(false);

		//キー登録
		_Input.AddKeyDownMap(KeyCode.Return, (type, key, inputs) => InputEnter(type, key, inputs));
		// Both handlers ignore key-up events and act only on the other key types.
		_Input.AddKeyDownMap(KeyCode.Escape, (type, key, inputs) => InputEscape(type, key, inputs));
	}

#region [ ピースメニュー ]
	/// <summary>
	/// One pie slot: its icon and its cell on the 3×3 grid used by the cursor.
	/// </summary>
	public struct PieCircle{
		public Image icon;
		public int upDown;
		public int rightLeft;
	}
	[SerializeField] private UnityEngine.Sprite[] _MenuSprite;
	[SerializeField] private Image[] _SelectedIcon;
	private PieCircle[] _PieCircle;
	private Image _Selected;
	private List<KeyCode> _SpecialMenuKeyList;
	private KeyCode _PieMenuKeyCode;

	/// <summary>
	/// Indices past the end of _SelectedIcon are ignored.
	/// </summary>
	public void SetSelectedIcon(int idx, UnityEngine.Sprite sprite){
		if(idx >= _SelectedIcon.Length){
			return;
		}
		_SelectedIcon [idx].sprite = sprite;
	}
	
	/// <summary>
	/// Counts the mouse updates whose vector passes 0.25 on each axis; once a counter reaches 5 the
	/// cursor moves one cell, clamped to -1..1. Example: five updates with x = 0.4 bring
	/// _InputRight to 5, _PieVector.x goes from 0 to 1, the step sound plays and all four counters
	/// reset. Counters are not reset between moves, so small pushes add up over time.
	/// </summary>
	private void PieMenuCursor (Vector2 curVector)
	{
		if(curVector.x > 0.25f){_InputRight++;}
		if(curVector.x < -0.25f){_InputLeft++;}
		if(curVector.y > 0.25f){_InputUp++;}
		if(curVector.y < -0.25f){_InputDown++;}

		bool sound = false; 
		if(_InputRight >= 5){ _PieVector.x = Mathf.Clamp (_PieVector.x + 1, -1, 1); sound = true; }
		if(_InputLeft >= 5){ _PieVector.x = Mathf.Clamp (_PieVector.x - 1, -1, 1); sound = true; }
		if(_InputUp >= 5){ _PieVector.y = Mathf.Clamp (_PieVector.y + 1, -1, 1); sound = true; }
		if(_InputDown >= 5){ _PieVector.y = Mathf.Clamp (_PieVector.y - 1, -1, 1); sound = true; }
		if(sound){
			_Sound.PlayEffect(0,js5SndMap.EffectMap.SE00_step, 0.2f);
			_InputUp = _InputDown = _InputRight = _InputLeft = 0; 
		}
		// The highlight moves only if a visible slot sits on the cursor cell; _FixUpDown and
		// _FixRightLeft keep the last such cell, which ClosePieMenu2 turns into the chosen index.
		Image icon = GetImageFrame ((int)_PieVector.y, (int)_PieVector.x);

		if(icon != null){
			_FixUpDown = (int)_PieVector.y;
			_FixRightLeft = (int)_PieVector.x;
			Vector2 pos = icon.rectTransform.anchoredPosition;
			_Selected.rectTransform.anchoredPosition = pos;
		}
	}

	private int _FixUpDown;
	private int _FixRightLeft;
	private int _InputRight;
	private int _InputLeft;
	private int _InputUp;
	private int _InputDown;
	private Vector2 _PieVector;
	/// <summary>
	/// Hands mouse input from the first-person controls to PieMenuCursor and starts the cursor at
	/// the centre cell.
	/// </summary>
	public void OpenPieMenu2 (Sprite[] sprites, js5PlayerInput input)
	{	
		input.SwitchFPSInput = false;
		input.AddMousePosEvent (PieMenuCursor);
		_PieVector = Vector2.zero;
		PrintPieMenu (true, sprites);
	}

	/// <summary>
	/// Returns the slot at the last valid cell, or -1 when no visible slot matches it.
	/// </summary>
	public int ClosePieMenu2 (js5PlayerInput input)
	{	
		_Sound.PlayEffect(0,js5SndMap.EffectMap.SE01_eat1, 0.2f);
		int idx = GetIndex(_FixUpDown, _FixRightLeft);
		input.DelMousePosEvent (PieMenuCursor);
		input.SwitchFPSInput = true;
		PrintPieMenu (false, null);
		return idx;
	}

	/// <summary>
	/// Sprite i goes to slot i; a null entry hides that slot, which then can no longer be chosen.
	/// </summary>
	private void PrintPieMenu(bool sw, UnityEngine.Sprite[] sprite = null){
		_MenuSprite = sprite;
		if(sw){
			_Input.SwitchFPSInput = true;
			_Pie.gameObject.SetActive(true);
			_PrintPie = true;
			if(_MenuSprite != null){
				for(int i = 0; i < _MenuSprite.Length; i++){
	                if (_MenuSprite[i] != null)
	                {
	                    _PieCircle[i].icon.gameObject.SetActive(true);
	                    _PieCircle[i].icon.sprite = _MenuSprite[i];
	                }
	                else
	                {
	                    _PieCircle[i].icon.gameObject.SetActive(false);
	                }
				}	
			}
		}else{
            _Input.SwitchFPSInput = false;
			_Pie.gameObject.SetActive(false);
			_PrintPie = false;
		}
	}

	/// <summary>
	/// 選択アイコンを返す
	/// </summary>
	/// <returns>The icon.</returns>
	private Image GetImageFrame(int upDown, int rightLeft){
		// Only active icons match, so hidden slots are skipped by both the cursor and the index
		// lookup.
		for(int i =0; i < _PieCircle.Length; i++){
			if(_PieCircle[i].upDown == upDown && _PieCircle[i].rightLeft == rightLeft && _PieCircle[i].icon.IsActive()){return _PieCircle[i].icon;}
		}
		return null;
	}

	private int GetIndex(int upDown, int rightLeft){
		for(int i =0; i < _PieCircle.Length; i++){
			if(_PieCircle[i].upDown == upDown && _PieCircle[i].rightLeft == rightLeft && _PieCircle[i].icon.IsActive()){return i;}
		}
		return -1;
	}
#endregion

	//================================================
	//インタフェース
	//================================================

#region [ スペシャルメニュー テキスト生成管理 ]
	/// <summary>
	/// スペシャルメニュー テキスト生成
	/// </summary>
	/// <param name="key"></param>
	/// <param name="menuText"></param>
	public void PrintSpecialMenu(KeyCode key, string menuText)
	{
		// An empty text removes the key or does nothing if it is absent; any other text adds or
		// replaces the line. The key list is rebuilt after every call so Update walks a fresh copy
		// of the keys.
		if(_SpecialMenu.ContainsKey(key))
		{
			if(menuText == string.Empty)
			{
				_SpecialMenu.Remove(key);
			}
			else
			{
				_SpecialMenu[key] = menuText;
			}
		}
		else
		{
			if(menuText != string.Empty)
			{
				_SpecialMenu.Add(key, menuText);
			}
		}

		_SpecialMenuKeyList = null;
		_SpecialMenuKeyList = new List<KeyCode>(_SpecialMenu.Keys);
	}
	#endregion

#region [ PrintEndDialog ]
	/// <summary>
	/// Showing the end dialog unlocks the cursor and hiding it locks the cursor again.
	/// </summary>
	public bool PrintEndDialog
	{
		set{
			_PrintEndDialog = value;
			_FPSC.SetCursorLock(!_PrintEndDialog);
			_EndDialog.gameObject.SetActive(_PrintEndDialog);
		}
		get{
			return _PrintEndDialog;
		}
	}


	public bool PrintFPS
	{
		get{return _PrintFps;}
		set{
			_PrintFps = value;
			_FPSText.gameObject.SetActive(_PrintFps);}
	}

#endregion

#region [ PrintSavingDialog ]
	/// <summary>
	/// 保存ダイアログ
	/// </summary>
	/// <param name="sw"></param>
	public void PrintSavingDialog(bool sw)
	{
		_SavingDialog.gameObject.SetActive(sw);
	}

	#endregion

#region [ PrintNameDialog ]
	/// <summary>
	/// 名前指定ダイアログ
	/// </summary>
	/// <param name="sw"></param>
	/// <param name="root"></param>
	public void PrintNameDialog(bool sw, js5Root root = null)
	{
		// Asking for the state the dialog is already in does nothing, so keys are not registered
		// twice and the name is not written again.
		if(_NameDialog.gameObject.activeSelf == sw)
		{
			return;
		}

		if(sw)
		{
			_OpenNameDialog = true;
			_FPSC.MenuOn = true;
			// Return and Escape become primary keys while the dialog is open; the close branch
			// unsets the same two.
			_Input.SetPrimaryKeyCode(KeyCode.Return);
			_Input.SetPrimaryKeyCode(KeyCode.Escape); 
			_NameDialog.gameObject.SetActive(true);
			// The field is cleared first, then filled with the root's current name when that name
			// is not empty.
			_NameField.textComponent.text = string.Empty;
			_NameField.text = string.Empty;
			if(root != null)
			{
				_jsRoot = root;
				if(_jsRoot._Live.MyName != string.Empty)
				{
					_NameField.text = _jsRoot._Live.MyName;
				}
			}
			_NameField.ActivateInputField();
		}
		else
		{
			_OpenNameDialog = false;
			if(_jsRoot != null)
			{
				// On close, the text shown in the field becomes the name of the root given at open
				// time if it differs; _jsRoot is then cleared, so a later close without a root
				// writes nothing.
				if(_NameField.textComponent.text != _jsRoot._Live.MyName)
				{
					_jsRoot._Live.MyName = _NameField.textComponent.text;
				}
				_jsRoot = null;
			}
			_NameDialog.gameObject.SetActive(false);
			_Input.UnsetPrimaryKeyCode(KeyCode.Return);
			_Input.UnsetPrimaryKeyCode(KeyCode.Escape);
			_FPSC.MenuOn = false;
		}
	}
	#endregion

#region [ PrintLiftText ]
	/// <summary>
	/// 持ち上げメニュー表示
	/// </summary>
	/// <param name="sw"></param>
	/// <param name="enableHairFront"></param>
	/// <param name="enableHairBack"></param>
	/// <param name="hasName"></param>
	public void PrintLiftText(bool sw, bool enableHairFront, bool enableHairBack, bool hasName)
	{	
		// Starts the open slide only on a change from closed to open, stopping any close slide and
		// clearing its flag so later closes are not refused.
		if(!_OpenLiftMenu && sw)
		{
			if(_CloseLiftMenuCoroutine != null)
			{
				StopCoroutine(_CloseLiftMenuCoroutine);
				_CloseLiftMenuCoroutine = null;
				_RunCloseLiftMenu = false;
			}
			_OpenLiftMenuCoroutine = czOpenLiftMenu();
			StartCoroutine(_OpenLiftMenuCoroutine);
			_OpenLiftMenu = true;
		}

		if(_OpenLiftMenu && !sw)
		{
			if(_OpenLiftMenuCoroutine != null)
			{
				StopCoroutine(_OpenLiftMenuCoroutine);
				_OpenLiftMenuCoroutine = null;
				_RunOpenLiftMenu = false;
			}
			_CloseLiftMenuCoroutine = czCloseLiftMenu();
			StartCoroutine(_CloseLiftMenuCoroutine);
			_OpenLiftMenu = false;
		}
	
		// The text is built only when showing; hiding sets the label empty. The hair heading
		// appears if either hair option is on, and the name line changes with hasName.
		string text = string.Empty;

		if(sw)
		{
			text += "==コスチューム変更==";
			text += "\n[2]頭巾";
			text += "\n[3]服";
			text += "\n[4]靴";
			text += "\n[5]パンツ（[T]チラッ)";
			text += "\n[6]リボン"; 
			text += "\n[7]バッグ";
			if(enableHairFront||enableHairBack){ 
				text += "\n==ヘアスタイル変更==";
			}
			if(enableHairFront){ 
				text += "\n[Z]前髪";
			}
			if(enableHairBack){ 
				text += "\n[X]後ろ髪";
			}
			text += "\n\n[H]コキャ(長押し)";
			text += "\n[V]撫でる(長押し)";

			if(hasName){
				text += "\n[N]名前を変える";
			}else{
				text += "\n[N]名前をつける";
			}
			text += "\n\n[Q]仔実装を離す";
		}

		_LiftText.text = text;
	}

	#endregion

#region [ PrintLockon ]
	/// <summary>
	/// Non-null while the blink runs, which keeps PrintLockon from starting a second one.
	/// </summary>
	private IEnumerator _LockonCoroutine;

	/// <summary>
	/// テキスト点滅：ロックオン用
	/// </summary>
	/// <param name="sw"></param>
	public void PrintLockon(bool sw)
	{
		if(sw)
		{
			_Lockon.gameObject.SetActive(sw);
			if(_LockonCoroutine == null)
			{
				_LockonCoroutine = czPrintLockon();
				StartCoroutine(_LockonCoroutine);
			}
		}
		else
		{
			if(_LockonCoroutine != null)
			{
				StopCoroutine(_LockonCoroutine);
				_LockonCoroutine = null;
			}
			_Lockon.gameObject.SetActive(sw);
		}
	}

	/// <summary>
	/// コルーチン：テキスト点滅
	/// </summary>
	/// <returns></returns>
	private IEnumerator czPrintLockon()
	{
		// Alpha moves by 2 per second between 1 and 0; Clamp01 makes both ends reached exactly, so
		// the equality checks flip the direction, giving a full blink in about one second.
		Color textColor = new Color(1, 0, 0, 1);
		float dir = -2;
		while(true)
		{
			yield return null;
			textColor.a = Mathf.Clamp01(textColor.a + (Time.deltaTime * dir));
			_Lockon.color = textColor;
			if(textColor.a == 0){dir = 2;}
			if(textColor.a == 1){dir = -2;}
		}
	}
	#endregion

#region [ InitInfoPanel PrintInfoPanel ]
	private Vector2 _HidePos;
	private Vector2 _ViewPos;
	private float _InfoPosValue;
	void InitInfoPanel()
	{
		// The hidden position is 100 units above the shown one.
		_HidePos = _ViewPos = _Info.anchoredPosition;
		_HidePos.y += 100f;
		_Info.anchoredPosition = _HidePos;
		StartCoroutine(czPrintInfoPanel());
	}

	/// <summary>
	/// Empty text is dropped; text and callback are queued together so both queues stay the same
	/// length.
	/// </summary>
	public void PrintInfoPanel(string infoText, UnityAction callback)
	{
		if(infoText != string.Empty)
		{
			_TextData.Enqueue(infoText);
			_Callback.Enqueue(callback);
		}
	}

	/// <summary>
	/// Checks the queue once a second and shows one message at a time: slide in over about half a
	/// second, run its callback, hold for 3 seconds, slide out over about half a second.
	/// </summary>
	IEnumerator czPrintInfoPanel()
	{
		while(true)
		{
			yield return new WaitForSeconds(1f);
			if(_TextData.Count > 0)
			{
				_InfoText.text = _TextData.Dequeue();

				_InfoPosValue = 0;
				_Sound.PlayEffect(0,js5SndMap.EffectMap.SE02_eat_konpeito, 0.5f);
				while(_InfoPosValue < 1f)
				{
					yield return null;
					_InfoPosValue = Mathf.Clamp01(_InfoPosValue + (Time.deltaTime * 2f));
					_Info.anchoredPosition = Vector2.Lerp(_HidePos, _ViewPos, _InfoPosValue);
				}
				UnityAction callback = _Callback.Dequeue();
				if(callback != null)
				{
					callback.Invoke();
				}

				yield return new WaitForSeconds(3f);
				while(_InfoPosValue > 0f)
				{
					yield return null;
					_InfoPosValue = Mathf.Clamp01(_InfoPosValue - (Time.deltaTime * 2f));
					_Info.anchoredPosition = Vector2.Lerp(_HidePos, _ViewPos, _InfoPosValue);
				}
			}
		}
	}
	#endregion

#region [ Update ]
	private int frameCount;
	private float prevTime;
	private float nextTime;

	void Update ()
	{
		//フレームレート表示
		if(_PrintFps)
		{
			frameCount++;
			// nextTime moves on by one second each time, so the label shows the frames counted
			// over roughly the last second.
			if(Time.time >= nextTime)
			{
				// The format pads to three digits, so 60 frames shows as 060 fps.
				_FPSText.text = frameCount.ToString("000 fps");
				frameCount = 0;
				nextTime++;
			}
		}

		//スペシャルメニューテキスト生成
		_SpecialMenuText.text = string.Empty;
		for(int i = 0; i < _SpecialMenuKeyList.Count; i++)
		{
			KeyCode key = _SpecialMenuKeyList[i];
			_SpecialMenuText.text += _SpecialMenu[key] + "\n";
		}
	}
	#endregion

	//--------------------------------
	//OnButton処理
	//--------------------------------
	private void InputEnter(js5PlayerInput.KeyType type, KeyCode key, js5PlayerInput input)
	{
		// Only key events other than key-up close the dialog.
		if(type == js5PlayerInput.KeyType.up)
		{
			return;
		}
		if(_NameDialog.gameObject.activeSelf) { PrintNameDialog(false);}
	}

	private void InputEscape(js5PlayerInput.KeyType type, KeyCode key, js5PlayerInput input)
	{
		// Escape does nothing while the title or system menu is shown; otherwise it closes an open
		// name dialog first, and only then toggles the end dialog.
		if(type == js5PlayerInput.KeyType.up){return;}
		if(_TitleController.TitlePrint){return;}
		if(_SystemMenu.IsSystemMenuOpen()){return;}

		if(_NameDialog.gameObject.activeSelf) { PrintNameDialog(false); }
		else if(!this.PrintEndDialog) { PrintEndDialog = true; }
		else{ PrintEndDialog = false;}
	}
}
