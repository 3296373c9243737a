using UnityEngine;

#region BasicClasses
/// <summary>
/// Base class for request to PlayerFlow or GameFlow
/// Used in Story Mode and HO
/// </summary>
public class UIRequest
{
    public string Id;

    public bool IsDone;

    /// <summary>
    /// Every request starts not done; the receiver marks it through SetDone.
    /// </summary>
    public UIRequest(string requestName)
    {
        Id = requestName;

        IsDone = false;
    }

    public virtual void SetDone()
    {
        IsDone = true;
    }
}
#endregion
