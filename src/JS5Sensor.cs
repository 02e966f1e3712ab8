/*
 * Watches which game field the owning js5Root stands in and reacts to contacts. A coroutine polls
 * the world once a second. On a field change, it keeps the world's count of characters in
 * TANK_BASE and that count's peak up to date, and reapplies the world's voice and effect volumes.
 * Trigger callbacks track whether a WALL collider touches. Collision callbacks turn fast TOY hits
 * and ground impacts into attacks, voices, sounds and damage, and contacts with JISSOU objects are
 * reported to the think component on enter and exit.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class JS5Sensor : MonoBehaviour
{
  public js5World.GameField MyArea
  {
    get { return _MyArea; }
  }
  [SerializeField]
  private js5World.GameField _MyArea;
  [SerializeField]
  private bool _Wall;
  public bool Wall
  {
    get { return _Wall; }
    set { _Wall = value; }
  }

  js5Root _root;
  js5World.GameField _NewArea;
  float _NextCheckTime;
  float _NextVoiceTime;

  // Use this for initialization
  void Start()
  {
    _root = GetComponent<js5Root>();
    StartCoroutine(czCheckMyArea());
  }
  IEnumerator czCheckMyArea()
  {
    while (true)
    {
      _NewArea = _root._World.GetField(_root._transform.position);
      // Fields are compared by name, so two field objects with the same name count as no move.
      if (_MyArea.name != _NewArea.name)
      {
        if (_NewArea.name == "TANK_BASE")
        {
          _root._World.GR_tmpCurTankJS++;
          if (_root._World.GR_maxTankJS < _root._World.GR_tmpCurTankJS)
          {
            _root._World.GR_maxTankJS = _root._World.GR_tmpCurTankJS;
          }
        }
        // Leaving TANK_BASE lowers the current count while the peak keeps its highest value.
        if (_MyArea.name == "TANK_BASE")
        {
          _root._World.GR_tmpCurTankJS--;
        }
        _MyArea = _NewArea;
        // セリフや効果音の音量調整をしてもらう.
        // 続けた結果、セーブして終了ちはルームデータから再設定されるので、ここに処理を追加することに.
        _root._Sound.VoiceVolume = _root._World.VoiceVolume;
        _root._Sound.EffectVolume = _root._World.SEVolume;
      }
      yield return new WaitForSeconds(1f);
    }
  }

  // Update is called once per frame
  void Update()
  {
  }
  public string MyAreaName
  {
    get { return _MyArea.name; }
  }
  void OnTriggerEnter(Collider other)
  {
    if (other.transform.root.tag == "JISSOU_Ghost") return;
    if (other.transform.root != _root._transform && other.transform.root != _root._GhostInstance.transform)
    {
    }
  }
  void OnTriggerStay(Collider other)
  {
    if (other.tag == "WALL")
    {
      // Wall is set on every stay and cleared by the first WALL exit, even if another WALL still
      // overlaps.
      Wall = true;
    }
  }

  void OnTriggerExit(Collider other)
  {
    if (other.tag == "WALL")
    {
      Wall = false;
    }
    if (other.transform.root.tag == "JISSOU_Ghost") return;
    if (other.transform.root != _root._transform && other.transform.root != _root._GhostInstance.transform)
    {
    }
  }
  void OnCollisionEnter(Collision collision)
  {
    if (collision.gameObject.tag == "TOY")
    {
      // Strength is the squared length of 0.3 times the relative velocity: a relative speed of 15
      // gives 4.5 squared, 20.25, just over the threshold of 20.
      float jsAttackHp = (collision.relativeVelocity * 0.3f).sqrMagnitude;
      if (jsAttackHp > 20f)
      {
        _root._Ghost.AttackJS("head", collision.relativeVelocity * 0.3f, 10f, js5SndMap.VoiceMap.HY24_デホッ);
        _root._World.GR_BallAttackCnt++;
      }
    }
    if (collision.transform.root.tag == "JISSOU")
    {
      _root._Think.DataListCollsionOtomodachi(collision.transform.root.gameObject, true);
    }
    if (collision.transform.root.gameObject.tag == "JSGHOST")
    {
      if (_NextCheckTime < Time.time)
      {
        //ガミギミ.セリフ削除.
        _NextCheckTime = Time.time + 0.3f;
      }
    }
  }
  public void OnGhostCollisionEnter(Collision collision)
  {
    if (collision.transform.tag == "GROUND")
    {
      // A landing at 2 units per second gives 0.6 squared, 0.36, which falls in the first damage
      // band and deals Mathf.Clamp(3.6, 10, 20), that is 10.
      float sound = (collision.relativeVelocity * 0.3f).sqrMagnitude;
      if (_NextVoiceTime < Time.time)
      {
        // The voice needs a sound of at least 1, a relative speed of about 3.34 or more, and a
        // character that is not dead.
        if (sound >= 1f && _root._Live.LiveStatValue != js5LiveMgr.LiveStat.dead)
        {
          _root._Sound.PlayVoice(js5SndMap.VoiceMap.HY17_テスッe_弱, 1f, 0, false);
        }
        if (!_root._Live.InBenki) //鈍器中は音によるダメージなしに変更 → 投げ上げられたときにもダメージを受けないように変更　でも本棚や鏡は痛そうだから死に設定してよさそう
        {
          if (sound >= 0.2f)
          {
            _root._Sound.PlayEffect(0, js5SndMap.EffectMap.SE23_軽くドン, 0, 0);
            _root._Live.SetDamage(Mathf.Clamp(sound * 10f, 10f, 20f));
            // Only a damage branch restarts the 1.5 second cooldown, so a voice alone does not
            // hold off the next impact.
            _NextVoiceTime = Time.time + 1.5f;
          }
          else if (sound > 0.01f)
          {
            _root._Sound.PlayEffect(0, js5SndMap.EffectMap.SE30_軽くとんっ, 0, 0);
            _root._Live.SetDamage(10f);
            _NextVoiceTime = Time.time + 1.5f;
          }
        }
      }
    }
    else
    {
      // The other object's root must carry a js5Root for this branch to reach its Ghost.
      js5Root aRoot = collision.transform.root.GetComponent<js5Root>();
      if (!aRoot._Ghost.IsRagdoll() && _root._Live.LiveStatValue != js5LiveMgr.LiveStat.dead) //ダメージを受けなかったらジニー仰天しないように条件追加
      {
        //GhostにAttack
        Vector3 jsHitVec = collision.relativeVelocity * -1f; //衝突方向と逆向きの力で攻撃
        collision.transform.root.GetComponent<js5Root>()._Ghost.AttackJS("chest", jsHitVec, 0f, js5SndMap.VoiceMap.HY19_テチャァq_驚);
      }
    }
  }
  void OnCollisionStay(Collision collision)
  {
  }
  void OnCollisionExit(Collision collision)
  {
    if (collision.transform.root.tag == "JISSOU")
    {
      // Exit reports false for the same JISSOU root that OnCollisionEnter reported true for.
      _root._Think.DataListCollsionOtomodachi(collision.transform.root.gameObject, false);
    }
  }
  void OnParticleCollision(GameObject other)
  {
  }
}
