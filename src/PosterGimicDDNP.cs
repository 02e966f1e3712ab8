using UnityEngine;

/// <summary>
/// Unlocks a feature once the player has stayed in the trigger for more than 5 s without leaving.
/// Leaving resets the timer. When the feature unlocks, the world shows a notice, sets its unlock
/// flag, and receives EnableDDNP as the callback, which refreshes the player's feeding menu with
/// every entry.
/// </summary>
public class PosterGimicDDNP : MonoBehaviour {

    [SerializeField]
    private float _DDNPStayTime = 0;
    [SerializeField]
    private bool _UnlockDDNP = false;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}


    public void EnableDDNP()
    {
        GameObject.Find("Player").GetComponent<js5Feeding>().UpdateMenuImage(js5Feeding.MenuType.all);

        _UnlockDDNP = true;
    }


    void OnTriggerStay(Collider other)
    {
        if(other.tag == "Player" && _UnlockDDNP == false)
        {
            // The timer grows only until the unlock, so after that, staying or leaving changes
            // nothing.
            _DDNPStayTime += Time.deltaTime;

            if(_DDNPStayTime > 5)
            {
                _UnlockDDNP = true;

                js5World _World = GameObject.Find("GameWorld").GetComponent<js5World>();
                
                if (_World)
                {
                    _World.PrintInfo("【ドドンパ　Mini】\n が利用可能になりました。", EnableDDNP);
                    _World.GR_UnlockDDNP = true;
                }
            }
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (other.tag == "Player" && _UnlockDDNP == false)
        {
            _DDNPStayTime = 0;
        }
    }
}
