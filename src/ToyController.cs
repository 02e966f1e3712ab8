/*
 * Caches this object's js5ObjectPositioner in Start; GetPositioner returns null until Start has
 * run.
 */
using UnityEngine;

/// <summary>
/// The ball.
/// </summary>
public class ToyController : MonoBehaviour {

    private js5ObjectPositioner _MyPositioner;

    void Start()
    {
        _MyPositioner = GetComponent<js5ObjectPositioner>();
    }

    public js5ObjectPositioner GetPositioner()
    {
        return _MyPositioner;
    }
}
