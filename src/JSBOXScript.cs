/*
 * A creature box that, once it has touched ground, spawns a creature from a prefab. It freezes the
 * creature's life stats, gives it a random makeup and a sleeping pose, and then pins it to an
 * attach point every frame. A player inside the trigger uses key 1 twice: first to open the box
 * through a chain of crossfades, then to wake the creature through a scripted greeting that runs
 * on the creature's own coroutine runner with a rollback. A kick, or the box tipping 80 degrees or
 * more, instead throws the creature free. _Mode gates the key menu: closed, none while opening,
 * open, then helloJS.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class JSBOXScript : MonoBehaviour {

    /// <summary>
    /// none is the busy state while the box is opening, so key presses and trigger entries add
    /// nothing. After helloJS, no prompt is offered again.
    /// </summary>
    private enum JSBoxMode
    {
        none = 0,
        closed,
        open,
        helloJS,
    }
    
    private js5World _World;
    private js5PlayerInput _Input;

    private Transform _transform;
    private Animator _Animator;
    private Rigidbody _Rigidbody;
    private BoxCollider _BoxCollider;
    private bool _BoxOpen = false;
    [SerializeField]
    private bool _OnGround = false;
    [SerializeField]
    private GameObject _JSPrefab;
    [SerializeField]
    private GameObject _Spawn;
    [SerializeField]
    private GameObject _AttachPoint;
    [SerializeField]
    private UnityEngine.AI.NavMeshObstacle _NavObstacle;
    private Transform _AttachTransform;

    private GameObject _NewJS;
    private js5Root _NewJSRoot;

    private js5Sound _Sound;

    private JSBoxMode _Mode = JSBoxMode.closed;

    /// <summary>
    /// True from the end of cxBirthJS until a kick or a wake-up. While true, Update copies the
    /// attach point's pose onto the creature, and the box checks whether it has tipped.
    /// </summary>
    private bool _AttachJS = false;

    // Use this for initialization
    void Start () {

        _World = GameObject.Find("GameWorld").GetComponent<js5World>();
        _Input = GameObject.Find("GameWorld").GetComponent<js5PlayerInput>();

        _Spawn = GameObject.Find("SpawnPoint");

        _Sound = GetComponent<js5Sound>();

        _transform = transform;
        _Animator = GetComponent<Animator>();
        _Rigidbody = GetComponent<Rigidbody>();
        _AttachTransform = _AttachPoint.transform;
        _BoxCollider = GetComponent<BoxCollider>();

        _World.GR_WellcomJS++;

    }
	// Update is called once per frame
	void Update () {

        // Falling below y = -30 destroys the box. OnDestroy then removes the key mapping.
        if (_transform.position.y < -30f)
        {
            Destroy(this.gameObject);
        }

        // cxBirthJS assigns _NewJS before its first yield, so this starts the coroutine only once
        // even though Update runs every frame.
        if (_OnGround && _NewJS == null)
        {
            StartCoroutine(cxBirthJS());
        }

        if (_AttachJS)
        {
            _NewJS.transform.position = _AttachPoint.transform.position;
            _NewJS.transform.rotation = _AttachPoint.transform.rotation;
        }

        // An angle of 80 degrees or more between the box's up and world up means the box lies on
        // its side or worse. The creature is thrown along the box's up with no torque. cxKiked
        // clears _AttachJS before yielding, so this fires once.
        if(_AttachJS && Vector3.Angle(Vector3.up, _transform.up) >= 80f)
        {
            Kicked(_transform.up, Vector3.zero);
        }
    }

    /// <summary>
    /// The spawn is spread over frames: instantiate at the spawn point, fetch js5Root, freeze stats
    /// and randomize, start the sleeping pose, then after 0.5 s warp the agent to the attach point.
    /// Pinning starts only after that.
    /// </summary>
    private IEnumerator cxBirthJS()
    {

        _NewJS = GameObject.Instantiate(_JSPrefab, _Spawn.transform.position, Quaternion.identity);

        yield return null;


        _NewJSRoot = _NewJS.GetComponent<js5Root>();

        yield return null;

        _NewJSRoot._Live.SetLiveStatFreeze(true);
        _NewJSRoot._Live.CreateRandomJS();

        yield return null;

        _NewJSRoot._Anim.MakeTransition(new string[] { "YokomukiNeteru" }, new int[]{ 1 }, null);

        yield return new WaitForSeconds(0.5f);

        _NewJSRoot._Agent.Warp(_AttachPoint.transform.position);

        _AttachJS = true;
    }

    /// <summary>
    /// Four crossfades of 0.3 s each take about 1.2 s before the box counts as open.
    /// </summary>
    private IEnumerator cxOpenJSBox()
    {
        yield return null;

        //箱を開けた音・ガチャコンというよりは箱の振動として開始時に発生
        _Sound.PlayEffect(0, js5SndMap.EffectMap.SE01_eat1, 0f, 0.2f);

        _Animator.CrossFade("OpenBoxHalf", 0.3f);
        yield return new WaitForSeconds(0.3f);
        _Animator.CrossFade("OpenBox", 0.3f);
        yield return new WaitForSeconds(0.3f);
        _Animator.CrossFade("OpenBox2Half", 0.3f);
        yield return new WaitForSeconds(0.3f);
        _Animator.CrossFade("OpenBox2", 0.3f);
        yield return new WaitForSeconds(0.3f);

        // A kick while opening threw the creature out, so there is no one left to wake.
        if (!_AttachJS) { yield break; }
        _Mode = JSBoxMode.open;

        // The wake prompt is offered right away, without waiting for the player to leave and
        // re-enter the trigger.
        _Input.DelKeyDownMap(KeyCode.Alpha1, PrintBoxMenu);
        _Input.AddKeyDownMap(KeyCode.Alpha1, PrintBoxMenu, "[1] 仔実装を起こす");

    }

    /// <summary>
    /// Plays the opening crossfades in reverse order, ending in CloseBox after about 1.2 s.
    /// </summary>
    private IEnumerator cxCloseJSBox()
    {
        yield return null;
        _Animator.CrossFade("OpenBox2Half", 0.3f);
        yield return new WaitForSeconds(0.3f);
        _Animator.CrossFade("OpenBox", 0.3f);
        yield return new WaitForSeconds(0.3f);
        _Animator.CrossFade("OpenBoxHalf", 0.3f);
        yield return new WaitForSeconds(0.3f);
        _Animator.CrossFade("CloseBox", 0.3f);
        yield return new WaitForSeconds(0.3f);
    }

    /// <summary>
    /// The menu key is removed first, so no open or wake request can start once the throw is under
    /// way.
    /// </summary>
    public void Kicked(Vector3 force, Vector3 torque)
    {
        _Input.DelKeyDownMap(KeyCode.Alpha1, PrintBoxMenu);

        StartCoroutine(cxKiked(force, torque));
    }

    /// <summary>
    /// Detaching happens before the first yield, so Update stops pinning in the same frame. The box
    /// flag is cleared, the stats are unfrozen, and collisions between the creature and the box are
    /// ignored. The creature is hit at the hips with the given force. After 0.1 s the box gets the
    /// same impulse plus the torque, and 3 s later its collider is turned off.
    /// </summary>
    private IEnumerator cxKiked(Vector3 force, Vector3 torque)
    {
        _AttachJS = false;
        yield return null;

        _World.JSBox(false);

        _NewJSRoot._Live.SetLiveStatFreeze(false);
        
        // Both the creature's capsule and its ghost bones ignore the box, so the thrown body does
        // not strike it again.
        Physics.IgnoreCollision(_NewJSRoot._CapCollider, _BoxCollider);
        _NewJSRoot._Ghostbone.SetIgnoreCollision(_BoxCollider);

        _NewJSRoot._Ghost.AttackJS("hips", force, 10f, js5SndMap.VoiceMap.HY20_テチャァァァァァァq);
        yield return new WaitForSeconds(0.1f);

        _Animator.Play("OpenBox2");
        _Rigidbody.AddForce(force, ForceMode.Impulse);
        _Rigidbody.AddTorque(torque, ForceMode.Impulse);

        yield return new WaitForSeconds(3f);
        _BoxCollider.enabled = false;
    }

    public void HelloNingen()
    {
        // A creature that was already kicked out or woken cannot be woken again.
        if (_AttachJS == false)
        {
            return;
        }

        // The sequence runs on the creature's runner. If it fails, HelloNingenRollback applies the
        // same release steps the sequence would have made: detach, unfreeze, box flag off,
        // collider off.
        _NewJSRoot.StartCo(cxHelloNingen(), HelloNingenRollback);
    }

    //エラーが発生した時にもとに戻す
    private void HelloNingenRollback()
    {
        _NavObstacle.enabled = false;

        _AttachJS = false;
        _BoxOpen = true;

        _World.JSBox(false);

        _NewJSRoot._Live.SetLiveStatFreeze(false);
        _NewJSRoot._Anim.ResetSpeed();
        _NewJSRoot._HLC.SetTarget();
        _BoxCollider.enabled = false;
    }

    /// <summary>
    /// The timeline is: nav obstacle off and detach; after 2 s, half-closed eyes and a voice; after
    /// 1 s, release and a slowed rise at speed 0.3 for 1.5 s; sit; head looks down, then left and
    /// right (±40 around y with -30 around x), then returns; move. After 2 s comes an optional
    /// greeting, then a looping voice and an idle pose.
    /// </summary>
    private IEnumerator cxHelloNingen()
    {

        _NavObstacle.enabled = false;

        yield return null;

        _AttachJS = false;
        _BoxOpen = true;


        yield return new WaitForSeconds(2f);


        _NewJSRoot._Emotion.SetEyeType(js5Emotion.EyeType.半閉じ);

        _NewJSRoot._Sound.PlayVoice(js5SndMap.VoiceMap.C02_茶q);

        yield return new WaitForSeconds(1f);

        _World.JSBox(false);

        _NewJSRoot._Live.SetLiveStatFreeze(false);
        Physics.IgnoreCollision(_NewJSRoot._CapCollider, _BoxCollider);
        _NewJSRoot._Ghostbone.SetIgnoreCollision(_BoxCollider);


        _NewJSRoot._Anim.SetSpeed(0.3f);
        _NewJSRoot._Anim.MakeTransition("rig|AomukeNeteru");

        yield return new WaitForSeconds(1.5f);
        _NewJSRoot._Anim.ResetSpeed();

        _NewJSRoot._Anim.MakeTransition("rig|Osuwari");

        _NewJSRoot._Sound.PlayVoice(js5SndMap.VoiceMap.TE05_テー);

        yield return new WaitForSeconds(1f);

        _NewJSRoot._BC.RotateBoneLocal("head", new Vector3(-30, 0, 0), 0.5f, "neck");

        yield return new WaitForSeconds(1f);

        _NewJSRoot._BC.RotateBoneLocal("head", new Vector3(-30, 40, 0), 0.5f, "neck");

        yield return new WaitForSeconds(0.5f);

        _NewJSRoot._Sound.PlayVoice(js5SndMap.VoiceMap.TE06_てーq);

        _NewJSRoot._BC.RotateBoneLocal("head", new Vector3(-30, -40, 0), 1f, "neck");

        yield return new WaitForSeconds(1f);

        _NewJSRoot._BC.RotateBoneLocal("head", new Vector3(-30, 0, 0), 0.5f, "neck");

        yield return new WaitForSeconds(1f);

        _NewJSRoot._BC.ReturnToRotation("head", 0.5f, "neck");

        _NewJSRoot._Anim.MakeTransition("Moving");

        yield return new WaitForSeconds(2f);

        // Only a player within the sensors gets the bow or wave greeting; otherwise this
        // goes straight to idle.
        if (_NewJSRoot._Think.CheckNingen() != js5Think.NingensensorZone.none)
        {
            string[] poseSet = { "Ojigi", "Techu001", "Techu001b", "Techu002", "Techu002b" };
            _NewJSRoot._SoptTurn.SetTurnLookAt(_NewJSRoot._World.GetPlayer().transform);

            yield return new WaitForSeconds(0.5f);

            // The integer Random.Range excludes its upper bound, so idx runs from 0 to 4. Index 0
            // is Ojigi, which drops the head look target, plays another voice and plays at half
            // speed.
            int idx = Random.Range(0, poseSet.Length);

            _NewJSRoot._HLC.SetTarget(_NewJSRoot._World.GetPlayerEye());

            yield return new WaitForSeconds(0.8f);

            _NewJSRoot._Emotion.SetEyeType(js5Emotion.EyeType.普通);
            _NewJSRoot._Emotion.SetMouse(0f, 0.5f, 0f);

            if (idx == 0)
            {
                _NewJSRoot._HLC.SetTarget();
                _NewJSRoot._Sound.PlayVoice(js5SndMap.VoiceMap.TES03_てすっd);
                _NewJSRoot._Anim.SetSpeed(0.5f);
            }
            else
            {
                _NewJSRoot._Sound.PlayVoice(js5SndMap.VoiceMap.TCA01_テチャq);
            }

            _NewJSRoot._Anim.MakeTransition(poseSet[idx]);

            // Polls every 0.1 s until the chosen pose state reports done, so the speed is reset
            // only after the pose ends.
            for (; ; )
            {
                if (_NewJSRoot._Anim.IsStateDone(poseSet[idx]))
                {
                    break;
                }

                yield return new WaitForSeconds(0.1f);
            }

            _NewJSRoot._Anim.ResetSpeed();
        }

        _NewJSRoot._HLC.SetTarget();

        // With idx2 at 4, the looping voice plays and the state name becomes "idle004".
        int idx2 = 4;

        if (idx2 == 4)
        {
            js5SndMap.VoiceMap[] voices = { js5SndMap.VoiceMap.TSN04_テッスンq };
            _NewJSRoot._Sound.PlayVoiceLoop(3, voices, new float[] { 0.3f }, new float[1]);
        }
        else
        {
            _NewJSRoot._Sound.PlayVoice(js5SndMap.VoiceMap.TCH03_テっちぃqu);
        }

        _NewJSRoot._Emotion.SetEyeType(js5Emotion.EyeType.ニコ);

        _NewJSRoot._Anim.MakeTransition("idle00" + idx2);

        yield return new WaitForSeconds(2f);






        // The collider turns off only at the end, after the creature has moved clear.
        _BoxCollider.enabled = false;


        _NewJSRoot.EndOfCo();

    }

    /// <summary>
    /// Puts the creature back to normal eyes, a closed mouth and the Moving state, if a creature
    /// exists.
    /// </summary>
    private void FreeJS()
    {
        if(_NewJSRoot != null)
        {
            _NewJSRoot._Emotion.SetEyeType(js5Emotion.EyeType.普通);
            _NewJSRoot._Anim.MakeTransition("Moving");
            _NewJSRoot._Emotion.SetMouse(0f, 0f, 0f);
        }
    }

    private void OnCollisionEnter(Collision collision)
    {

        if(collision.gameObject.tag == "JISSOU")
        {
            // The energy is the squared magnitude of 0.3 × relative velocity. It exceeds 1 when
            // the relative speed is above about 3.33. For example, a speed of 4 gives 1.2² = 1.44,
            // which hurts the creature.
            float energy = (collision.relativeVelocity * 0.3f).sqrMagnitude;

            if(energy > 1)
            {
                js5Ghost g = collision.gameObject.transform.root.GetComponent<js5Ghost>();
                g.AttackJS("hips", collision.relativeVelocity * 0.3f, 1f, js5SndMap.VoiceMap.HY24_デホッ);
            }
        }

        if (collision.gameObject.tag == "GROUND")
        {
            // The step sound plays only on the first landing, because _OnGround is not cleared
            // again.
            if(_OnGround == false)
            {
                _Sound.PlayEffect(0, js5SndMap.EffectMap.SE00_step);
            }

            _OnGround = true;
        }
    }

    private void OnCollisionExit(Collision collision)
    {
    }

    private void OnTriggerEnter(Collider other)
    {
        // Any tag starting with "Player" counts. The prompt label follows _Mode, and the none and
        // helloJS modes offer nothing.
        if (other.tag.StartsWith("Player"))
        {
            if(_Mode == JSBoxMode.closed)
            {
                _Input.AddKeyDownMap(KeyCode.Alpha1, PrintBoxMenu, "[1] 箱を開ける");
            }
            if(_Mode == JSBoxMode.open)
            {
                _Input.AddKeyDownMap(KeyCode.Alpha1, PrintBoxMenu, "[1] 仔実装を起こす");
            }
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.tag.StartsWith("Player"))
        {
            _Input.DelKeyDownMap(KeyCode.Alpha1, PrintBoxMenu);
        }
    }

    private void PrintBoxMenu(js5PlayerInput.KeyType type, KeyCode key, js5PlayerInput input)
    {
        // Only key-down presses act.
        if (type == js5PlayerInput.KeyType.up)
        {
            return;
        }

        // Changing the mode to none before the open coroutine starts means the open check below
        // fails in the same call, and repeated presses while opening do nothing.
        if (_Mode == JSBoxMode.closed)
        {
            _Mode = JSBoxMode.none;
            _Input.DelKeyDownMap(KeyCode.Alpha1, PrintBoxMenu);
            StartCoroutine(cxOpenJSBox());
        }

        if (_Mode == JSBoxMode.open)
        {
            _Mode = JSBoxMode.helloJS;

            _Input.DelKeyDownMap(KeyCode.Alpha1, PrintBoxMenu);
            HelloNingen();
        }
    }

    private void OnDestroy()
    {
        _Input.DelKeyDownMap(KeyCode.Alpha1, PrintBoxMenu);
    }
}
