using UnityEngine;

public class WaitForFrames : CustomYieldInstruction
{
    private int _frameCount;
    private bool _isLock;

    /// <summary>
    /// Waits numberOfFrames frames. With isLock the LockController is held, and it is released once
    /// keepWaiting is polled on or after the target frame.
    /// </summary>
    public WaitForFrames(int numberOfFrames, bool isLock = false)
    {
        _frameCount = Time.frameCount + numberOfFrames;
        _isLock = isLock;
        if (_isLock && LockController.Instance)
        {
            LockController.Instance.Lock(this);
        }
    }

    public override bool keepWaiting
    {
        get
        {
            if (_isLock && Time.frameCount >= _frameCount && LockController.Instance)
            {
                LockController.Instance.UnLock(this);
                _isLock = false;
            }

            // Zero or negative frames finish at once, and the lock is released on that poll.
            return Time.frameCount < _frameCount;
        }
    }
}
