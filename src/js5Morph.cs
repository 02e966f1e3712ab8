using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 表情の仕掛モーフ (モーフ名別に再生を行う为、停止设定な目標で実行するな)
/// </summary>
public class js5Morph : MonoBehaviour {

	/// <summary>
	/// 仕掛モーフ
	/// </summary>
	public struct MorphTarget {
		public string	objectName;		//モーフ搜索	_Parts.GetModelObject(name, out mo)
		public string	morphName;		//対象モーフ名
		public int		morphIdx;		//対象モーフのidx

		public float	start;			//開始位置
		public float	target;			//目標位置
		public float	current;		//現在位置

		public float	tickValue;		//刻み値	| 1/tickValue	sec	| target ~ start 目標へ到着に必要な時間
		public float	currentTickValue;//現在刻み値| 1.0  ~ 0Ratio	| target ~ start 目標への状況

		public Action<string>	callback;
	}


	private js5Root									_root;

	private List<MorphTarget>						_MorphTarget = new List<MorphTarget>();

	/// <summary>
	/// Finishing an older morph to the same target fires its callback first, so nothing waiting on
	/// it misses the notification.
	/// </summary>
	private void DeleteTarget(string objectName, string morphName) {
		for( int i = _MorphTarget.Count - 1; 0 <= i; --i ) {
			if( _MorphTarget[i].objectName == objectName ) {
				if( _MorphTarget[i].morphName == morphName ) {

					if( null != _MorphTarget[i].callback ) { _MorphTarget[i].callback(_MorphTarget[i].morphName); }		//戻し忘が無い様に利用する场合戻して削除
					_MorphTarget.RemoveAt(i);
					return;
				}
			}
		}
	}

	public void SetMorphTarget(string objectName, string morphName, float targetValue, float targetSec = 0f, Action<string> callback = null) {

		DeleteTarget( objectName, morphName );		//更新な目標削除
		// No part holds a "*bone*" morph, so that request ends at once: nothing is listed and
		// its callback fires.
		if (objectName == "*bone*") {
			if( null != callback ) { callback(morphName); }

		} else {
			js5Parts.ModelObject mo;

			if (_root._Parts.GetModelObject (objectName, out mo)) {
				MorphTarget mt = new MorphTarget ();

				mt.objectName = objectName;
				mt.morphName = morphName;
				// A morph name the mesh does not have is not listed.
				mt.morphIdx = -1;
				for (int a = 0; a < mo.morphs.Length; a++) {
					if (mo.morphs [a] == morphName) {
						mt.morphIdx = a;
						break;
					}
				}
				if (mt.morphIdx < 0) { return; }

				mt.start = mt.current = mo.smr.GetBlendShapeWeight (mt.morphIdx);
				mt.target = Mathf.Clamp (targetValue, 0.0f, 100.0f);

				mt.currentTickValue = 0.0f;
				// targetSec is the duration: 0.5 gives a tick of 2 per second; zero gives infinity
				// and the morph finishes on its first frame.
				mt.tickValue = 1.0f / targetSec;		//何秒間か指定
				mt.callback = callback;

				_MorphTarget.Add (mt);
			}

			return;
		}
	}


	private void Start () {
		_root = GetComponent<js5Root> ();
	}

	private void Update () {

		// While paused, morph progress freezes rather than racing ahead with time.
		if (_root.RootPause) { return; } //止まってるな

		for (int i = _MorphTarget.Count - 1; 0 <= i; --i) {
			MorphTarget mt = _MorphTarget [i];
			js5Parts.ModelObject mo;

			if (_root._Parts.GetModelObject (mt.objectName, out mo)) {
				mt.currentTickValue = Mathf.Clamp (mt.currentTickValue + (mt.tickValue * Time.deltaTime), 0.0f, 1.0f);

				// Lerping from current, not from start, makes the motion ease out, with the weight
				// reaching the target when the tick hits 1.
				mt.current = Mathf.Lerp (mt.current, mt.target, mt.currentTickValue);
				mo.smr.SetBlendShapeWeight (mt.morphIdx, mt.current);

				_MorphTarget[i] = mt;
				// The final weight is written before removal, so the callback sees the morph at
				// its target.
				if (1.0f <= mt.currentTickValue) {
					if( null != mt.callback ) { mt.callback(mt.morphName); }
					_MorphTarget.RemoveAt (i);
				}
			}
		}
	}
}
