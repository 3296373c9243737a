using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A scene object the hint system can point at.
/// </summary>
public interface IHintable
{
    string GetName();

    bool IsHintable();

    /// <summary>
    /// isResetHint is set when the returned objects are the final target, so the hint ends there.
    /// </summary>
    List<GameObject> GetHintTarget(ref bool isResetHint);

    /// <summary>
    /// Names of the hintables that stay blocked until this one is done.
    /// </summary>
    List<string> GetObjectsBlockedByThis();
}
