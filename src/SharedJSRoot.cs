using UnityEngine;

/// <summary>
/// A Behavior Designer shared variable for js5Root, implicitly convertible from one.
/// </summary>
[System.Serializable]
public class SharedJSRoot : BehaviorDesigner.Runtime.SharedVariable<js5Root>
{
    public static implicit operator SharedJSRoot(js5Root value) { return new SharedJSRoot { Value = value }; }
}
