/*
 * Shows the HO win dialog while the lock controller is locked with this handler as key, and
 * releases the lock after the request completes.
 */
using HOSystem;
using UnityEngine;

public class HoWinHandler: InterfaceRequestHandler
{
    public override string Execute(UIRequest request)
    {
        LockController.Instance.Lock(this);
        
        HOManager.Instance.DialogWin.ShowWindow(() =>
        {
            request.SetDone();
            LockController.Instance.UnLock(this);
        });

        return null;
    }
}
