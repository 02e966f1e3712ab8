using UnityEngine;

/// <summary>
/// Food, konpeito and DDNP: eaten in bites, each giving an equal share of the item's totals.
/// </summary>
public class js5ItemObject : MonoBehaviour {

    [SerializeField]
    float _Heal;
    [SerializeField]
    float _Happy;
    [SerializeField]
    float _DDNP;
    [SerializeField]
    int _Bites = 10;

    private int _Eaten;
    private js5ObjectPositioner _MyPositioner;

    void Start()
    {
        _MyPositioner = GetComponent<js5ObjectPositioner>();
    }

    public js5ObjectPositioner GetPositioner()
    {
        return _MyPositioner;
    }

    /// <summary>
    /// Adds one bite's gains. The last bite destroys the item and returns false.
    /// </summary>
    public bool EatFood(ref float heal, ref float happy, ref float ddnp)
    {
        heal += _Heal / _Bites;
        happy += _Happy / _Bites;
        ddnp += _DDNP / _Bites;
        _Eaten++;
        if (_Eaten < _Bites)
        {
            return true;
        }
        Destroy(gameObject);
        return false;
    }
}
