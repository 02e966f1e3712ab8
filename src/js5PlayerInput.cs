/*
 * Each frame, sends keyboard and mouse input to handlers that other components register. Each key
 * maps to one action in _KeyMap. Update walks _KeyMapList, a copy of the keys that is rebuilt
 * after registrations change, calls the action with down or up, and counts presses. While the
 * primary key list is non-empty, only primary keys and free keys (those registered with popup
 * text) are handled. The mouse buttons, wheel and pointer movement each hold a single handler, and
 * OutputKeyResults sends the key and button counts as analytics events.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityStandardAssets.Characters.FirstPerson;
using UnityEngine.Analytics;

public class js5PlayerInput : MonoBehaviour {

	[SerializeField]	FirstPersonController _FPSC;
	[SerializeField]	js5HUDPanel	_HUD;

	// JS操作キーの登録 ----------
	[SerializeField]	List<KeyCode>	_KeyMapList;
	/// <summary>
	/// Set by AddKeyDownMap and DelKeyDownMap; the next Update rebuilds _KeyMapList and clears it.
	/// </summary>
	bool							_CreateKeyMapList;			// KeyMapListの再生成を表す
	/// <summary>
	/// JSKeyMap is a struct, so any change to an entry must be written back into the dictionary.
	/// </summary>
	Dictionary<KeyCode, JSKeyMap>	_KeyMap = new Dictionary<KeyCode, JSKeyMap>();

	// マウス操作イベントの登録 ----------
	[SerializeField]	bool[]	_MouseButtonLock;
	/// <summary>
	/// Press counts per button, raised only when a press handler is registered.
	/// </summary>
	int[]						_MouseButtonCnt = new int[3];
	/// <summary>
	/// One handler per button; registering again replaces the earlier one.
	/// </summary>
	UnityEngine.Events.UnityAction<int>[]	_MouseDown = new UnityEngine.Events.UnityAction<int>[3];
	UnityEngine.Events.UnityAction<int>[]	_MouseUp = new UnityEngine.Events.UnityAction<int>[3];
	UnityEngine.Events.UnityAction<Vector2>	_MousePosEvent;
	UnityEngine.Events.UnityAction<float>	_MouseWheelEvent;

	// UI操作としてインプットを使用する。JSは操作できない。 ----------
	bool		_FPSCSwitch;

	// アナリティクス補助用
	public void OutputKeyResults()
	{
		// キー入力のうち使用回数の合計を取ります(登録キー全部)
		for (int i = 0; i < _KeyMapList.Count; ++i) {
			// The key name becomes the analytics field name.
			string kn = _KeyMapList[i].ToString();
			// A key deleted since the last rebuild is still in _KeyMapList and is skipped.
			if (!_KeyMap.ContainsKey(_KeyMapList[i])) {
				continue;
			}
			int cnt = _KeyMap[_KeyMapList[i]].useCount;

			if (cnt > 0) {
				// Sends one event per used key, each holding a single name and count pair.
				Analytics.CustomEvent("KeyMap", new Dictionary<string, object> { { kn, cnt } });
			}
		}

		// マウス操作の使用回数
		string[] bn = new string[]{ "left", "right", "middle" }; 
		// The entries of bn follow MouseBtn order: 0 left, 1 right, 2 middle.
		for (int i = 0; i < _MouseButtonCnt.Length; ++i) {
			string name = bn[i];
			int cnt = _MouseButtonCnt[i];

			if (cnt > 0) {
				Analytics.CustomEvent("KeyMap", new Dictionary<string, object> { { name, cnt } });
			}
		}
	}

	public bool SwitchFPSInput {
		get {
			return _FPSCSwitch;
		}
		set {
			_FPSCSwitch = value;
			// MenuOn also stops the wheel zoom in js5Player.
			_FPSC.MenuOn = _FPSCSwitch;
		}
	}

	void Start()
	{
		_MouseButtonLock = new bool[3];
	}

	// ====================================================================================================
	//	登録関数
	// ----------------------------------------------------------------------------------------------------
	//	KeyDown系はキーダウン時の操作を登録する

	// キーボードの入力を登録         PRIMARY / FREE
	public bool AddKeyDownMap(KeyCode key, UnityEngine.Events.UnityAction<KeyType, KeyCode, js5PlayerInput> action, string popup = "")
	{
		// Returns false for a null action or a key already bound to a different action.
		// Registering the same action again returns true early, with no list rebuild and no HUD
		// call. Delegates made from the same method and instance compare equal.
		if (action == null) {
		   return false;
		}
		// キー入力が既に設定されていたら
		if (_KeyMap.ContainsKey(key)) {
			JSKeyMap kc = _KeyMap[key];
		   // すでに登録されているイベントなら、何もしないで終わる
			if (kc.KeyAction == action) {
				return true;
			}
			// 登録済みのイベントが存在するなら、登録拒否
			if (kc.KeyAction != null && kc.KeyAction != action) {
				return false;
			}
			// FreeKeyは、ポップアップが有効のキー
			if (popup != string.Empty) {
				kc.FreeKey = true;
			}
			kc.KeyAction = action;
			// Writes the modified copy of the struct back into the dictionary.
			_KeyMap[key] = kc;			// 構造体はコピーが渡されて、代入しないと値が反映されない
		} else {
			JSKeyMap kc = new JSKeyMap();
			// FreeKeyは、ポップアップが有効のキー
			if (popup != string.Empty) {
				kc.FreeKey = true;
			}
			kc.KeyAction = action;
			_KeyMap.Add(key, kc);
		}
		_CreateKeyMapList = true;
		// キーボード操作はHUDにポップアップで表示する
		_HUD.PrintSpecialMenu(key, popup);

		return true;
	}

	public void DelKeyDownMap(KeyCode key, UnityEngine.Events.UnityAction<KeyType, KeyCode, js5PlayerInput> action, string popup = "")
	{
		if (action == null) {
		   return;
		}

		// キー入力が既に設定されていたら
		if (_KeyMap.ContainsKey(key)) {
			// Removes the entry only when the given action equals the stored one.
			if (_KeyMap[key].KeyAction == action) {
				_KeyMap.Remove(key);
			}
		}
		// The list rebuild and HUD call happen even when nothing was removed.
		_CreateKeyMapList = true;
		// キーボード操作はHUDにポップアップで表示する
		_HUD.PrintSpecialMenu(key, popup);
	}

	// マウス座標移動を取得
	public bool AddMousePosEvent(UnityEngine.Events.UnityAction<Vector2> mousePosEvent)
	{
		// Replaces any earlier handler; always returns true.
		_MousePosEvent = mousePosEvent;
		return true;
	}

	// 登録したマウス座標移動を削除
	public void DelMousePosEvent(UnityEngine.Events.UnityAction<Vector2> mousePosEvent)
	{
		if (_MousePosEvent == mousePosEvent) {
			_MousePosEvent = null;
		}
	}

	// マウスホイール移動を取得
	public bool AddMouseWheelEvent(UnityEngine.Events.UnityAction<float> mouseWheelEvent)
	{
		_MouseWheelEvent = mouseWheelEvent;
		return true;
	}

	// 登録したマウスホイールを削除
	public void DelMouseWheelEvent(UnityEngine.Events.UnityAction<float> mouseWheelEvent)
	{
		if (_MouseWheelEvent == mouseWheelEvent) {
			_MouseWheelEvent = null;
		}
	}

	// 左中右のクリックを取得
	public bool AddMouseButtonEvent(MouseBtn btn, UnityEngine.Events.UnityAction<int> mouseDown, UnityEngine.Events.UnityAction<int> mouseUp)
	{
		// The press and release handlers are set together for the button index.
		_MouseDown[(int)btn] = mouseDown;
		_MouseUp[(int)btn] = mouseUp;
		return true;
	}

	// マウスクリックイベントを削除
	public void DelMouseButtonEvent(MouseBtn btn, UnityEngine.Events.UnityAction<int> mouseDown, UnityEngine.Events.UnityAction<int> mouseUp)
	{
		// Both handlers must match before the button is cleared.
		if (_MouseDown[(int)btn] == mouseDown && _MouseUp[(int)btn] == mouseUp) {
			_MouseDown[(int)btn] = null;
			_MouseUp[(int)btn] = null;
		}
	}

	// ====================================================================================================
	//	FREE&PRIMARYキーコードの登録
	// ----------------------------------------------------------------------------------------------------
	//	PRIMARYはAbort不能なキー操作とし、新規操作要求を却下する

	// メニューでPRIMARYキーを使用している場合は、新規操作の要求をしないようにする
	[SerializeField]	List<KeyCode>	_PrimaryKeyCode = new List<KeyCode>();

	public void SetPrimaryKeyCode(KeyCode key)
	{
		// Only registered keys can become primary, and each key is added at most once. For
		// example, with P held the list is [P], and a K press is ignored unless K is free.
		if (!_KeyMap.ContainsKey(key)) {
			return;
		}

		if (_PrimaryKeyCode.Contains(key)) {
			return;
		}

		_PrimaryKeyCode.Add(key);
	}

	public void UnsetPrimaryKeyCode(KeyCode key)
	{
		if (_PrimaryKeyCode.Contains(key)) {
			_PrimaryKeyCode.Remove(key);
		}
	}

	// キーイベントでオンになるものは、-down でオフになるものは -up を受け取るように対応してください
	// ペア成立の保証は取りませんので、状態チェックは別途行うようにしてください
	public void ClearPrimaryKeyCode()
	{
		// Drops all primary keys without calling any release handlers.
		_PrimaryKeyCode.Clear();
	}

	// ====================================================================================================
	//	プロパティ
	// ----------------------------------------------------------------------------------------------------
	// マウスボタン入力ロック(2D操作系スクリプトであれば全部見送る)
	public bool MouseLeftLock {
		get {
			return _MouseButtonLock[0];
		}
		set {
			_MouseButtonLock[0] = value;
		}
	}

	/// <summary>
	/// Middle uses index 2 and right uses index 1, matching Unity's mouse button numbers.
	/// </summary>
	public bool MouseMiddleLock {
		get {
			return _MouseButtonLock[2];
		}
		set {
			_MouseButtonLock[2] = value;
		}
	}

	public bool MouseRightLock {
		get {
			return _MouseButtonLock[1];
		}
		set {
			_MouseButtonLock[1] = value;
		}
	}

	// いずれかのキー入力を行ったことを表す(UI系スクリプトに反映させる)
	[SerializeField]	bool	_UsingKey;

	/// <summary>
	/// Update checks this after each key and stops the key loop when it is true, then clears it. A
	/// flag set outside Update therefore lasts until the end of the next Update.
	/// </summary>
	public bool UsingKey {
		get {
			return _UsingKey;
		}
		set {
			_UsingKey = value;
		}
	}

	// ====================================================================================================
	//	更新//	実際のキー入力に反応し、必要なActionを実行する
	// ----------------------------------------------------------------------------------------------------

	void Update () {

		// キー入力が登録されたときに動作するように変更します
		if (_CreateKeyMapList) {
			// Handlers that add keys change only _KeyMap; the new keys are handled from the next
			// frame on.
			_KeyMapList = null;
			_KeyMapList = new List<KeyCode>(_KeyMap.Keys);
			_CreateKeyMapList = false;
		}

		// マウス座標移動(カーソルロックしていないときのみ)
		if (_MousePosEvent != null && _FPSCSwitch) {
			// Pointer movement is sent only while SwitchFPSInput is true.
			Vector2	pos = Vector2.zero;
			pos.x = Input.GetAxis("Mouse X");
			pos.y = Input.GetAxis("Mouse Y");
			_MousePosEvent(pos);
		}

		// マウスホイールスクロール
		if (_MouseWheelEvent != null) {
			// Called every frame, even when the wheel has not moved and the value is 0.
			float wheel = Input.GetAxis("Mouse ScrollWheel");
			_MouseWheelEvent(wheel);
		}

		// マウスボタン
		for (int i = 0; i < 3; ++i) {
			// A locked button skips both its press and its release handling.
			if (_MouseButtonLock[i]) {
				continue;
			}

			// プレスマウスボタン
			if (Input.GetMouseButtonDown(i) && _MouseDown[i] != null) {
				// The handler receives the button index.
				_MouseDown[i](i);
				_MouseButtonCnt[i]++;
			}
			// リリースマウスボタン
			if (Input.GetMouseButtonUp(i) && _MouseUp[i] != null) {
				_MouseUp[i](i);
			}
		}

		// キーボードのキー入力操作
		for (int i = 0; i < _KeyMapList.Count; ++i) {
			// The order of this copy, together with UsingKey, decides which keys are still checked
			// in this frame.
			KeyCode k = _KeyMapList[i];
			// A key deleted by a handler earlier in this loop is still in the snapshot.
			if (!_KeyMap.ContainsKey(k)) {
				continue;
			}

			// プライマリキーが登録してあれば、プライマリキー以外は、完全に無視する
			if (_PrimaryKeyCode.Count > 0 && !_PrimaryKeyCode.Contains(k)) {
				// プライマリキー使用時でも、JISSOU操作だけは使えるようにする
				if (!_KeyMap[k].FreeKey) {
					continue;
				}
			}

			// プレスキー
			if (_KeyMap[k].KeyAction != null) {
				// A press and a release of the same key can both be handled in one frame.
				if (Input.GetKeyDown(k)) {
					// The action may change _KeyMap, so the entry is read again after it runs
					// and the count goes to the key's current mapping, if it still has one.
					JSKeyMap j;
					_KeyMap[k].KeyAction(KeyType.down, k, this);
					if (_KeyMap.TryGetValue(k, out j)) {
						// The count is raised on a copy and then written back.
						j.useCount++;
						_KeyMap[k] = j;
					}
				}
				// リリースキー
				if (Input.GetKeyUp(k) && _KeyMap.ContainsKey(k)) {
					// The ContainsKey check matters because the press action may have removed the
					// key.
					_KeyMap[k].KeyAction(KeyType.up, k, this);
				}
			}

			// いずれかのキーが実行中の場合、残りは見ない
			// ここが操作のプライオリティを決めている
			if (UsingKey) {
				break;	// exit
			}
		}
		// 今回UpdateでInputを使ったかどうかのフラグを一度オフにする
		UsingKey = false;
	}

	// **********************************************************************************************************************
	//	メンバ構造体
	// **********************************************************************************************************************

	public struct JSKeyMap
	{
		/// <summary>
		/// Set when the key is registered with popup text; free keys are still checked while
		/// primary keys are held.
		/// </summary>
		public bool	FreeKey;
		public UnityEngine.Events.UnityAction<KeyType, KeyCode, js5PlayerInput>	KeyAction;
		/// <summary>
		/// Raised by Update on each press and reported by OutputKeyResults.
		/// </summary>
		public int	useCount;
	}

	// ----------------------------------------------------------------------------------------------------
	//	メンバ列挙型
	// ----------------------------------------------------------------------------------------------------
	public enum KeyType
	{
		  /// <summary>
		  /// Handlers receive down on press and up on release, and must tell the two apart
		  /// themselves.
		  /// </summary>
		  down
		, up
	}

	public enum MouseBtn
	{
		  /// <summary>
		  /// The values serve as array indices and match Unity's numbering for the left, right and
		  /// middle mouse buttons.
		  /// </summary>
		  left = 0
		, right
		, middle
	}
}
