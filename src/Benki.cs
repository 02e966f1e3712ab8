using UnityEngine;

/// <summary>
/// The toilet. For now only its steps; none means not in the toilet.
/// </summary>
public class Benki : MonoBehaviour {

    public enum BenkiStep { none, Begin, OroOro, Funbari, Flush, Sayonara, Terminate }
}
