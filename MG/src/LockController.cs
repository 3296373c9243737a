/*
 * Reference-counted lock shared as a singleton. Each object that calls Lock is recorded once, and
 * the BoxCollider2D on this object is enabled while any locker remains. OnLockStateChanged fires
 * only when the state flips. Each Lock must be matched by an UnLock with the same object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LockController : MonoBehaviour
{
    public event Action<bool> OnLockStateChanged;

    public static LockController Instance;

    private readonly List<object> _lockerObjects = new List<object>();
    private bool _isInventoryLockOn;

    private BoxCollider2D _boxCollider2D;

    public bool IsInventoryLockOn => _isInventoryLockOn;
    public bool IsLocked => _lockerObjects.Count > 0;

    private void Awake()
    {
        Instance = this;
        _boxCollider2D = GetComponent<BoxCollider2D>();
        
        Cheater_AddConsoleCommands();
    }

    private void OnDestroy()
    {
        Instance = null;
        
        Cheater_RemoveConsoleCommands();
    }

    /// <summary>
    /// Returns true only for the first locker. A repeat call by the same locker is ignored and
    /// returns false, so locking twice needs only one UnLock.
    /// </summary>
    public bool Lock(object locker)
    {
        if (_lockerObjects.Contains(locker))
        {
            return false;
        }

        if (!IsLocked)
        {
            _lockerObjects.Add(locker);
            
            _boxCollider2D.enabled = true;

            OnLockStateChanged?.Invoke(true);
            return true;
        }

        _lockerObjects.Add(locker);
        return false;
    }

    /// <summary>
    /// Returns true only when the last locker leaves.
    /// </summary>
    public bool UnLock(object locker)
    {
        if (!IsLocked || !_lockerObjects.Contains(locker))
        {
            return false;
        }

        _lockerObjects.Remove(locker);

        if (!IsLocked)
        {
            _boxCollider2D.enabled = false;

            OnLockStateChanged?.Invoke(false);
            return true;
        }
        
        return false;
    }
    
    private void Cheater_AddConsoleCommands()
    {
    }

    private void Cheater_RemoveConsoleCommands()
    {
    }
}
