using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the Animator bools that CHANGESTATICANIM steps set on this object and sets them again
/// whenever the object is enabled, because an Animator loses its parameters while inactive.
/// </summary>
public class ChangeStaticAnimationHelper : MonoBehaviour
{
    private readonly Dictionary<string, bool> _states = new Dictionary<string, bool>();

    public void AddState(string boolName, bool value)
    {
        _states[boolName] = value;
        GetComponent<Animator>().SetBool(boolName, value);
    }

    /// <summary>
    /// Forgets the state and sets the bool back to the opposite of the value it was added with.
    /// </summary>
    public void RemoveState(string boolName, bool value)
    {
        _states.Remove(boolName);
        GetComponent<Animator>().SetBool(boolName, !value);
    }

    private void OnEnable()
    {
        var animator = GetComponent<Animator>();
        foreach (var state in _states)
            animator.SetBool(state.Key, state.Value);
    }
}
