/*
 * A shop poster where the player orders a creature box with key 1. While the world has fewer
 * creatures than the cap, entering the trigger shows a prompt whose label depends on the order and
 * box state. Ordering shows a notice with AmazonJS as its callback. When called, it waits 3 to 5
 * s, picks the drop point farthest from the player and raises _Drop. The next Update then spawns
 * the box with a random yaw and marks the world as holding a box.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PosterGimicSHOP : MonoBehaviour {


    [SerializeField]
    private GameObject _JSBox;
    private js5World _World;
    private js5PlayerInput _Input;

    [SerializeField]
    private Transform[] _DropPoints;
    [SerializeField]
    private bool _OrderJS = false;
    [SerializeField]
    private bool _Drop = false;

    private js5Sound _Sound;
    private int _DropIdx;

	// Use this for initialization
	void Start () {
        _World = GameObject.Find("GameWorld").GetComponent<js5World>();
        _Input = GameObject.Find("GameWorld").GetComponent<js5PlayerInput>();

        _Sound = GetComponent<js5Sound>();
    }
	
	// Update is called once per frame
	void Update () {
		
        if(_Drop == true)
        {
            if(_World.IsJSBox() == false)
            {
                var obj = GameObject.Instantiate(
                    _JSBox,
                    _DropPoints[_DropIdx].position,
                    Quaternion.AngleAxis(Random.Range(0,359), Vector3.up)
                    );
            }

            // The flag is cleared and the world's box flag set even when the spawn was skipped
            // because a box already existed.
            _Drop = false;
            _World.JSBox(true);
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if(other.tag == "Player")
        {
            // At the creature cap, no prompt is added at all. Every label maps to OrderJS, which
            // itself refuses while an order is pending or a box already exists.
            if (_World.GetJSNum() < js5World._MaxJSCnt)
            {
                if (_OrderJS == false)
                {
                    if (_World.IsJSBox() == false)
                    {
                        _Input.AddKeyDownMap(KeyCode.Alpha1, OrderJS, "[1] 仔実装を注文する");
                    }
                    else
                    {
                        _Input.AddKeyDownMap(KeyCode.Alpha1, OrderJS, "配達済みです");
                    }
                }
                else
                {
                    _Input.AddKeyDownMap(KeyCode.Alpha1, OrderJS, "ただいま配送中です");
                }
            }
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (other.tag == "Player")
        {
            _Input.DelKeyDownMap(KeyCode.Alpha1, OrderJS);
        }
    }

    private void OrderJS(js5PlayerInput.KeyType type, KeyCode key, js5PlayerInput input)
    {
        if(_OrderJS == true)
        {
            return;
        }

        if (_World.IsJSBox() == true)
        {
            return;
        }

        _OrderJS = true;

        // Delivery starts only when PrintInfo invokes the AmazonJS callback. _OrderJS stays true
        // until then, which blocks repeated orders.
        _World.PrintInfo("仔実装を注文しました", AmazonJS);
        _Input.DelKeyDownMap(KeyCode.Alpha1, OrderJS);
        _Input.AddKeyDownMap(KeyCode.Alpha1, OrderJS, "ただいま配送中です");
    }

    private void AmazonJS()
    {
        StartCoroutine(cxAmazonJS());
    }

    private IEnumerator cxAmazonJS()
    {
        float pingPongTime = Random.Range(3f, 5f);

        yield return new WaitForSeconds(pingPongTime);

        //仔実装飛来
        _Sound.PlayEffect(0, js5SndMap.EffectMap.SE00_step);

        Vector3 playerPos = _World.GetPlayer().transform.position;
        float distance = 0;
        _DropIdx = 0;

        // Comparing squared distances picks the same point as comparing distances. For example,
        // points 2 m and 5 m away give 4 and 25, so the 5 m point wins. With no drop points,
        // _DropIdx stays 0.
        for(int i = 0; i < _DropPoints.Length; i++)
        {
            var dis = (_DropPoints[i].position - playerPos).sqrMagnitude;

            if(dis > distance)
            {
                distance = dis;
                _DropIdx = i;
            }
        }

        if(_DropIdx >= 0)
        {
            _Drop = true;
        }

        _OrderJS = false;
        _Input.DelKeyDownMap(KeyCode.Alpha1, OrderJS);
    }
}
