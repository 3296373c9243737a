/*
 * Base for minigame stages: Init supplies the index and save callback that subclasses keep in
 * _index and _saveState, and Win raises OnStageWin for listeners.
 */
using System;
using UnityEngine;

public abstract class MgStage : MonoBehaviour
{
    [SerializeField] protected string _mgStageInfo;
    public delegate void OnWin();
    public event OnWin OnStageWin;

    protected Action _saveState;
    protected int _index;

    public abstract void Init(int index, MgStageStateController state, Action _saveState);
    public abstract void SetDefaultState();

    public abstract void Reset();
    public abstract void Skip();

    protected virtual void Win()
    {
        OnStageWin?.Invoke();
    }
    protected abstract void Save();

    public abstract void Load();
    public abstract bool IsCompleted();
    protected abstract void CheckWin();
}
