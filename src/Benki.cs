using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The toilet. The player at it flushes with key 1: the JS in the water go through the steps
/// from Begin to Terminate, 2 s each, and at Sayonara the flushed ones leave the room.
/// </summary>
public class Benki : MonoBehaviour {

    public enum BenkiStep { none, Begin, OroOro, Funbari, Flush, Sayonara, Terminate }

    private js5World _World;
    private js5PlayerInput _Input;
    private bool _Flushing;

    void Start()
    {
        _World = GameObject.Find("GameWorld").GetComponent<js5World>();
        _Input = GameObject.Find("GameWorld").GetComponent<js5PlayerInput>();
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.tag == "Player")
        {
            _Input.AddKeyDownMap(KeyCode.Alpha1, Flush, "[1] 水を流す");
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (other.tag == "Player")
        {
            _Input.DelKeyDownMap(KeyCode.Alpha1, Flush);
        }
    }

    private void Flush(js5PlayerInput.KeyType type, KeyCode key, js5PlayerInput input)
    {
        if (type == js5PlayerInput.KeyType.down && !_Flushing)
        {
            StartCoroutine(cxFlush());
        }
    }

    private IEnumerator cxFlush()
    {
        _Flushing = true;
        _World.GR_FlushToilet++;
        for (BenkiStep step = BenkiStep.Begin; step <= BenkiStep.Terminate; step++)
        {
            List<js5Root> inBenki = GetJSInBenki();
            foreach (js5Root root in inBenki)
            {
                root._Think.SendBenkiActionMsg(step, 2f, 2f);
            }
            // The flushed leave the room: the most at once is kept, the living and the dead
            // (killed) are counted apart.
            if (step == BenkiStep.Sayonara)
            {
                _World.GR_maxBenkiJS = Mathf.Max(_World.GR_maxBenkiJS, inBenki.Count);
                foreach (js5Root root in inBenki)
                {
                    if (root._Live.LiveStatValue == js5LiveMgr.LiveStat.dead)
                    {
                        _World.GR_FlushKilledJS++;
                    }
                    else
                    {
                        _World.GR_FlushLivingJS++;
                    }
                    root.DestroyJS();
                }
            }
            yield return new WaitForSeconds(2f);
        }
        _Flushing = false;
    }

    private List<js5Root> GetJSInBenki()
    {
        List<js5Root> list = new List<js5Root>();
        foreach (GameObject go in GameObject.FindGameObjectsWithTag("JISSOU"))
        {
            js5Root root = go.GetComponent<js5Root>();
            if (root != null && root._Live.InBenki)
            {
                list.Add(root);
            }
        }
        return list;
    }
}
