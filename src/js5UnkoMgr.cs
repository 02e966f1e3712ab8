/*
 * Makes a character release unko objects from its "Anal" bone. Fire, OmoraFire, FireAtOnce and
 * DDNP each load an amount into _FireValue and start cxFireUnko, which spends it in steps of 20
 * and spawns prefabs under the F_UNKO object. Fire goes through the root's StartCo with
 * cUnkoPosing, a scripted sequence of walking, lifting the skirt, posing, firing and reacting, and
 * passes UnkoPosingRollback as its rollback. _FireUnko blocks a second entry until cxFireUnko
 * ends. Start must run before any entry point, because it resolves _root, _Anal, the folder and
 * the hang target mover.
 */
using UnityEngine;
using System.Collections;

public class js5UnkoMgr : MonoBehaviour
{
    js5Root _root;
    GameObject _Anal;
    GameObject _UNKOFolder;
    [SerializeField] GameObject _UnkoPrefab;
    [SerializeField] ParticleSystem _Particle;

    /// <summary>
    /// Scales the chest impulse of a DDNP burst: multiplied by 0.5 when pants are on and by 1.3
    /// when they are off.
    /// </summary>
    [SerializeField] float _DDNPower = 6f;
    bool _PosingDone;
    /// <summary>
    /// Set once cUnkoPosing or the rollback has started cxFireUnko, so the rollback does not start
    /// a second firing.
    /// </summary>
    bool _IsExecFireUnkoCoroutine;
    /// <summary>
    /// Serialized, but DDNP() also sets it, and cxFireUnko clears it after the first burst.
    /// </summary>
    [SerializeField] bool _DDNP;
    [SerializeField] float _FireValue; // うんの発射残量
    /// <summary>
    /// Seconds between spawn steps; each step takes 20 from _FireValue.
    /// </summary>
    float _UnkoInterval;
    /// <summary>
    /// Re-entry guard: each entry point sets it, and it is cleared only when the cxFireUnko loop
    /// finishes.
    /// </summary>
    bool _FireUnko;
    [SerializeField] GameObject _Cube;
    [SerializeField] js5HangTargetMover _HangTargetMover;


    /// <summary>
    /// cUnkoPosing waits after its UnkoPose transition until this sets _PosingDone.
    /// </summary>
    public void UnkoPoseStandby() // 次のAnim遷移が終わるまでのブロック
    {
        _PosingDone = true;
    }

    /// <summary>
    /// Undoes the skirt and hair IK. If firing had not begun yet, it plays a fart and runs
    /// cxFireUnko over that sound's length, so the loaded _FireValue is still spent and _FireUnko
    /// can clear.
    /// </summary>
    void UnkoPosingRollback()
    {
        _root._ItemAnim.SkirtReset();
        _root._Hair.SetBackHairIKTarget(null, null, false, true);
        if (!_IsExecFireUnkoCoroutine)
        {
            js5SndMap.EffectMap[] mm = { js5SndMap.EffectMap.SE06_onara_046, js5SndMap.EffectMap.SE07_onara_005L, js5SndMap.EffectMap.SE08_onara_023L, js5SndMap.EffectMap.SE09_onara_034L };
            float len = _root._Sound.PlayEffectRandom(1, mm, new float[] { 0.05f, 0.05f, 0.05f, 0.05f }, 0f);
            StartCoroutine(cxFireUnko(len));
            _IsExecFireUnkoCoroutine = true;
        }
    }

    IEnumerator cUnkoPosing()
    {
        _IsExecFireUnkoCoroutine = false;
        // Only on a field whose name starts with "FLOOR_", and not for 糞蟲, does the character walk
        // to the toilet first; SetMoveTarget is retried every 0.1 s until it accepts.
        if (_root._World.GetField(_root._transform.position).name.StartsWith("FLOOR_") && _root._Live.JSBEhav != js5LiveMgr.JSBehavType.糞蟲)
        {
            _root._Face.SetFaceType(js5Face.JsFacePreset.オドロキ);
            float time = Time.time;
            while (!_root._Think.SetMoveTarget(_root._World.GetJSToilet(), 2f, false))
                yield return new WaitForSeconds(0.1f);
            yield return null;
            yield return null;
            js5SndMap.VoiceMap[] vm = { js5SndMap.VoiceMap.TES09_手酢q_短, js5SndMap.VoiceMap.TCH08_手っ地_短, js5SndMap.VoiceMap.TES09_手酢q_短, js5SndMap.VoiceMap.NONE, js5SndMap.VoiceMap.NONE };
            while (!_root._AIC.IsArrived())
            {
                yield return new WaitForSeconds(.6f);
                _root._Sound.PlayVoiceRandom(vm, null, 0f);

                // While walking, a 野良 character holding more than 120 is attacked by the ghost
                // once 3 s have passed, and the sequence is aborted; for example, a tank of 200
                // hits this on the first poll after 3 s.
                if (_FireValue > 120f && time + 3f < Time.time && _root._Live.JSBEhav == js5LiveMgr.JSBehavType.野良)
                {
                    _root._Ghost.AttackJS("chest", _root._Bone.GetBone("chest").tr.forward * 1.5f + Vector3.up, 0f, js5SndMap.VoiceMap.HY17_テスッe_弱);
                    _root.AbotOfCo(string.Empty);
                    yield break;
                }
            }
            yield return new WaitForSeconds(0.1f);
            _root._SoptTurn.SetTurnLookAt(_root._World.GetJSToiletTurnPoint());
            yield return new WaitForSeconds(.5f);
        }
        if (_root._Live.JSBEhav != js5LiveMgr.JSBehavType.糞蟲)
        {
            _root._Face.SetFaceType(js5Face.JsFacePreset.普通暗い);
            _root._Anim.MakeTransition(@"rig|KyoroKyoro", 0, null);
            while (true)
            {
                yield return null;
                if (_root._Anim.IsStateDone(@"rig|KyoroKyoro", 1f))
                    break;
            }
        }
        // The Mekuriage transition is requested again every frame until that state reaches
        // normalized time 1; the skirt is lifted once, at 0.45.
        if (_root._Live.Fuku >= 1)
        {
            bool skirtUp = false;
            while (true)
            {
                _root._Anim.MakeTransition(@"rig|Mekuriage", 0, null);
                yield return null;
                if (_root._Anim.GetCurrentStateName() == @"rig|Mekuriage" && _root._Anim.GetCurrentStateTime() >= 1f)
                    break;
                if (_root._Anim.GetCurrentStateName() == @"rig|Mekuriage" && _root._Anim.GetCurrentStateTime() >= 0.45f && !skirtUp)
                {
                    _root._ItemAnim.SkirtUp();
                    skirtUp = true;
                }
            }
        }
        // PersonalityValue is added to this and to most later waits, so it stretches the whole
        // sequence.
        yield return new WaitForSeconds(1f + _root._Live.PersonalityValue);

        // With pants on and a nonzero pancon level, one piece is spawned with energy lerped from
        // 0.5 to 1.5 by level/100 (level 50 gives 1.0); then the pants are removed and the level
        // drops by 100.
        if (_root._Live.Pants >= 1 && _root._Live.Pancon && _root._Live.PanconLevel > 0f)
        {
            Vector3 pos = _Anal.transform.position;
            GameObject unko = Instantiate(_UnkoPrefab, pos, Quaternion.LookRotation(-_Anal.transform.forward));
            unko.transform.parent = _UNKOFolder.transform;
            unko.GetComponent<UnkoController>()._Enagy = Mathf.Lerp(0.5f, 1.5f, _root._Live.PanconLevel / 100f);
        }
        _root._Live.Pants = 0;
        if (_root._Live.Pancon)  // pancon
        {
            _root._Live.AddPanconLevel(-100);
        }



        yield return new WaitForSeconds(.5f + _root._Live.PersonalityValue);
        // Cleared before the transition, so only an UnkoPoseStandby call made after this point
        // releases the wait.
        _PosingDone = false;
        _root._Anim.MakeTransition(@"rig|UnkoPose", 0, null);
        while (!_PosingDone)
            yield return null;


        _root._Hair.SetBackHairIKTarget(_root._Bone.GetBone("hand.L").go, _root._Bone.GetBone("hand.R").go);
        yield return new WaitForSeconds(1f);
        _root._Face.SetFaceType(js5Face.JsFacePreset.恍惚);
        _root._Anim.MakeTransition(@"rig|UnkoPP", 0, null);
        js5SndMap.EffectMap[] map0 = { js5SndMap.EffectMap.SE06_onara_046, js5SndMap.EffectMap.SE07_onara_005L, js5SndMap.EffectMap.SE08_onara_023L, js5SndMap.EffectMap.SE09_onara_034L };
        float onaraLen = _root._Sound.PlayEffectRandom(1, map0, new float[] { 0.05f, 0.05f, 0.05f, 0.05f }, 0f);
        // Set before starting so that a rollback during firing cannot start a second one; the
        // yield waits until all of _FireValue is spent.
        _IsExecFireUnkoCoroutine = true;
        yield return StartCoroutine(cxFireUnko(onaraLen));

        _IsExecFireUnkoCoroutine = true;
        yield return new WaitForSeconds(1 + _root._Live.PersonalityValue);
        _root._Anim.MakeTransition(@"rig|idle001", 0, null);
        yield return new WaitForSeconds(0.1f);
        _root._Hair.SetBackHairIKTarget(null, null, false, true);
        yield return new WaitForSeconds(.5f + _root._Live.PersonalityValue);
        // Pants are put back only after firing has finished.
        _root._Live.Pants = 1;
        yield return new WaitForSeconds(.5f + _root._Live.PersonalityValue);
        if (_root._Live.Fuku >= 1)
        {
            _root._ItemAnim.SkirtReset();
        }
        while (true)
        {
            _root._Anim.MakeTransition(@"rig|idle001", 0, null);
            yield return null;
            if (_root._Anim.GetCurrentStateName() == @"rig|idle001" && _root._Anim.GetCurrentStateTime() >= 1f)
                break;
        }

        // Characters other than 野良 react: 優良 gets 笑顔中 and TH03, any other type gets テチチ and TES03.
        if (_root._Live.JSBEhav != js5LiveMgr.JSBehavType.野良)
        {
            if (_root._Live.JSBEhav == js5LiveMgr.JSBehavType.優良)
            {
                _root._Face.SetFaceType(js5Face.JsFacePreset.笑顔中);
            }
            else
            {
                _root._Face.SetFaceType(js5Face.JsFacePreset.テチチ);
            }
            while (true)
            {
                _root._Anim.MakeTransition(@"rig|Techu002b", 0, null);
                yield return null;
                if (_root._Anim.GetCurrentStateName() == @"rig|Techu002b" && _root._Anim.GetCurrentStateTime() >= 1f)
                    break;
            }
            _root._Live.SetHohoAka(true, 1.5f + _root._Live.PersonalityValue);
            if (_root._Live.JSBEhav == js5LiveMgr.JSBehavType.優良)
            {
                _root._Sound.PlayVoice(js5SndMap.VoiceMap.TH03_テ火ーq);
            }
            else
            {
                _root._Sound.PlayVoice(js5SndMap.VoiceMap.TES03_てすっd);
            }
        }
        yield return new WaitForSeconds(1 + _root._Live.PersonalityValue);
        _root._Anim.MakeTransition(@"rig|Moving", 0, null);
        // Hands control back to the root, which ends the coroutine that StartCo began.
        _root.EndOfCo();
    }

    /// <summary>
    /// Spreads the steps over the sound: with onaraLen 2 s and _FireValue 100 there are 5 steps, so
    /// the interval is 0.4 s; an onaraLen of 0 keeps the caller's interval. ddnpSw is captured at
    /// the start because _DDNP is cleared after the first burst.
    /// </summary>
    IEnumerator cxFireUnko(float onaraLen)
    {
        bool ddnpSw = _DDNP;
        if (onaraLen > 0f)
        {
            _UnkoInterval = onaraLen / (_FireValue / 20f);
        }
        while (_FireValue > 0f)
        {
            // With pants on, a step spawns a piece only once PanconLevel is at least 100. Below
            // that, a normal step adds 20 to the level and spends 20, so from 0 it takes five
            // steps and 100 of the amount. A DDNP step adds deltaTime×1000 and spends nothing, so
            // it repeats until the level reaches 100.
            if (_root._Live.Pants >= 1)
            {
                if (_root._Live.PanconLevel >= 100f) // pancon
                {
                    // A DDNP burst with pants on breaks the hang joint (setting death type ddnp if
                    // it broke), plays SE18, pushes the chest and resets the amount to 100 for the
                    // pieces that follow.
                    if (_DDNP)
                    {
                        if (_HangTargetMover.BreakJoint())
                            _root.SetDeathType = js5Root.DeathType.ddnp;
                        _root._Sound.PlayEffect(1, js5SndMap.EffectMap.SE18_ban);
                        _root._Ghost.AttackJS("chest", (_root._Bone.GetBone("chest").tr.up + _root._Bone.GetBone("chest").tr.forward * 0.5f) * (_DDNPower * 0.5f), 5f, js5SndMap.VoiceMap.HY08_チャーーーq);
                        _FireValue = 100f;
                        _DDNP = false;
                    }
                    else
                    {
                        // The clamp caps what remains at 120 after every step: DDNP's 400 becomes
                        // 120 after the first step.
                        _FireValue = Mathf.Clamp(_FireValue - 20f, 0f, 120f);
                        Vector3 pos = _Anal.transform.position;
                        // Random offset of up to 0.05 on the horizontal plane, so stacked pieces
                        // don't spawn at one point.
                        Vector2 ofs = Random.insideUnitCircle * .05f;
                        pos.x += ofs.x;
                        pos.z += ofs.y;
                        GameObject unko = Instantiate(_UnkoPrefab, pos, Quaternion.LookRotation(-_Anal.transform.forward));
                        unko.transform.parent = _UNKOFolder.transform;
                        if (ddnpSw)
                            unko.GetComponent<UnkoController>()._Enagy = 1f;
                        else
                            unko.GetComponent<UnkoController>()._Enagy = Random.Range(0.1f, 0.25f);
                    }
                }
                else
                {
                    if (_DDNP)
                    {
                        _root._Live.AddPanconLevel(Time.deltaTime * 1000);
                    }
                    else
                    {
                        _root._Live.AddPanconLevel(20f);
                        _FireValue = Mathf.Clamp(_FireValue - 20f, 0f, 120f);
                    }
                }
            }
            else
            {
                // With pants off, a DDNP burst adds SE19, particles and a stronger push. Every
                // step then spawns a piece and launches it along the bone's forward direction,
                // turned by a random ±35° yaw, at 0.5 to 1.5 speed as a velocity change.
                if (_DDNP)
                {
                    if (_HangTargetMover.BreakJoint())
                        _root.SetDeathType = js5Root.DeathType.ddnp;
                    _root._Sound.PlayEffect(1, js5SndMap.EffectMap.SE19_BaBan);
                    _Particle.Play();
                    _root._Ghost.AttackJS(@"chest", (_root._Bone.GetBone(@"chest").tr.up + _root._Bone.GetBone(@"chest").tr.forward * 0.5f) * (_DDNPower * 1.3f), 5f, js5SndMap.VoiceMap.HY20_テチャァァァァァァq);
                    _DDNP = false;
                }
                _FireValue = Mathf.Clamp(_FireValue - 20f, 0f, 120f);
                Vector3 pos = _Anal.transform.position;
                GameObject unko = Instantiate(_UnkoPrefab, pos, Quaternion.LookRotation(-_Anal.transform.forward));
                unko.transform.parent = _UNKOFolder.transform;
                // Without ddnpSw the prefab's own energy is kept.
                if (ddnpSw)
                    unko.GetComponent<UnkoController>()._Enagy = 1f;

                unko.GetComponent<Rigidbody>().AddForce((Quaternion.AngleAxis(Random.Range(-35f, 35f), Vector3.up) * _Anal.transform.forward) * Random.Range(.5f, 1.5f), ForceMode.VelocityChange);
            }
            yield return new WaitForSeconds(_UnkoInterval);
        }
        _FireUnko = false;
    }


    /// <summary>
    /// Moves the tank into _FireValue and empties it. The 0.2 s interval is used only if the posing
    /// fart returns length 0.
    /// </summary>
    public void Fire()
    {
        if (_FireUnko)
            return;
        _FireUnko = true;
        _FireValue = _root._Live.UnkoTankValue;
        _root._Live.UnkoTankValue = 0f;
        _UnkoInterval = 0.2f;
        _root.StartCo(cUnkoPosing(), UnkoPosingRollback);
    }

    /// <summary>
    /// Loads like Fire but skips the posing sequence and fires at once, with the interval taken
    /// from the fart length.
    /// </summary>
    public void OmoraFire()
    {
        if (_FireUnko)
            return;
        _FireUnko = true;
        _FireValue = _root._Live.UnkoTankValue;
        _root._Live.UnkoTankValue = 0f;
        _UnkoInterval = 0.2f;
        js5SndMap.EffectMap[] map0 = { js5SndMap.EffectMap.SE06_onara_046, js5SndMap.EffectMap.SE07_onara_005L, js5SndMap.EffectMap.SE08_onara_023L, js5SndMap.EffectMap.SE09_onara_034L };
        float onaraLen = _root._Sound.PlayEffectRandom(1, map0, new float[] { 0.05f, 0.05f, 0.05f, 0.05f }, 0f);
        StartCoroutine(cxFireUnko(onaraLen));
    }
    /// <summary>
    /// Fires a single step without touching the tank: 1 minus 20 clamps to 0 and the loop ends. If
    /// the pants are on and the pancon level is below 100, the step only raises the level by 20.
    /// </summary>
    public void FireAtOnce()
    {
        if (_FireUnko)
            return;
        _FireUnko = true;
        _FireValue = 1f;
        _UnkoInterval = 0f;
        js5SndMap.EffectMap[] map0 = { js5SndMap.EffectMap.SE25_Short_onara_001, js5SndMap.EffectMap.SE26_Short_onara_002, js5SndMap.EffectMap.SE27_Short_onara_006 };
        _root._Sound.PlayEffectRandom(1, map0, new float[] { 0.05f, 0.05f, 0.05f }, 0f);
        StartCoroutine(cxFireUnko(0f));
    }

    /// <summary>
    /// Returns false while firing is in progress. Otherwise it empties the tank and fires 400 at
    /// 0.05 s intervals in DDNP mode.
    /// </summary>
    public bool DDNP()
    {
        if (_FireUnko)
            return false;
        _FireUnko = true;
        _FireValue = 400f;
        _root._Live.UnkoTankValue = 0f;
        _UnkoInterval = 0.05f;
        _DDNP = true;
        StartCoroutine(cxFireUnko(0f));

        return true;
    }

    /// <summary>
    /// js5Root must sit on the same object, and "F_UNKO" and "HangTargetMover" must exist in the
    /// scene; the serialized mover field is overwritten here.
    /// </summary>
    void Start()
    {
        _root = GetComponent<js5Root>();
        _Anal = _root._Bone.GetBone(@"Anal").go;
        _UNKOFolder = GameObject.Find(@"F_UNKO");
        _HangTargetMover = GameObject.Find(@"HangTargetMover").GetComponent<js5HangTargetMover>();
    }

    void Update()
    {

    }
}
