/*
 * Runs an enchantment puzzle whose steps must be done in a fixed order, some of them only under
 * sun or moon light. MmgEnchantmentStateController holds a done flag per step, the current light
 * and a skip flag, and story mode stores it as JSON under the puzzle name. Save(index) marks a
 * step done when the light fits and otherwise resets the puzzle. Every save rechecks the order,
 * resetting on a gap and winning once all steps are done. Loading reapplies the saved steps
 * without their animation steps. Skipping plays each missing step in turn and changes the light
 * first where needed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public class MmgEnchantmentStateController
{
    private bool[] _events;
    /// <summary>
    /// Public, so Json.NET serializes it along with the Events and IsSun properties.
    /// </summary>
    public bool IsSkiped = false;
    private bool _isSun;

    public bool[] Events { get => _events; set => _events = value; }
    public bool IsSun { get => _isSun; set => _isSun = value; }

    /// <summary>
    /// New state has every step undone and the sun active; Clear restores exactly this.
    /// </summary>
    public MmgEnchantmentStateController(int size) {
        _events = new bool[size];
        _isSun = true;
    }

    public void SetDone(int index)
    {
        _events[index] = true;
    }

    public void Clear()
    {
        for (int i = 0; i < _events.Length; i++)
        {
            _events[i] = false;
        }
        _isSun = true;
    }
}

public class MmgEnchantment : MgManager
{
    private MmgEnchantmentStateController _stateController;
    [SerializeField] private List<MmgEnchantmentData> _rightStructOrder;
    [SerializeField] private Animator animator;
    [SerializeField] private List<ActionStep> _sun;
    [SerializeField] private List<ActionStep> _moon;
    [SerializeField] private List<ActionStep> _loseSteps;

    public List<MmgEnchantmentData> RightStructOrder { get => _rightStructOrder; set => _rightStructOrder = value; }

    private bool _isSkipAnimationPlaying = false;
    private Coroutine _skipRoutine;

    private void OnEnable()
    {
        StartGame();
        // In story mode, this fresh controller is replaced by the saved copy when one exists.
        _stateController = new MmgEnchantmentStateController(_rightStructOrder.Count);

        if (PlayerInfo.Instance.IsStoryMode && SaverAdapter.HasKey(_mgName))
            _stateController = JsonConvert.DeserializeObject<MmgEnchantmentStateController>(SaverAdapter.GetString(_mgName, ""));
        else
        {
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(CommonSounds.start_mmg);
            SetDefaultState();
            SaveState();
        }
        
        LoadGame();
        CheckWin();
    }

    protected override void SetDefaultState()
    {
        _stateController.Clear();
        SaveState();
    }

    protected override void SaveState()
    {
        if (PlayerInfo.Instance.IsStoryMode)
        {
            SaverAdapter.SetString(_mgName, JsonConvert.SerializeObject(_stateController));
            SaverAdapter.Save();
        }

        CheckWin();
    }

    protected override void CheckWin()
    {
        // lockState turns on at the first undone step, and any done step after it means the order
        // was broken. For example, done, done, undone, undone gives count 2 and nothing happens,
        // while done, undone, done triggers ResetMg.
        int count = 0;
        bool lockState = false;
        for (int i = 0; i < _rightStructOrder.Count; i++)
        {
            if (lockState && _stateController.Events[i])
            {
                ResetMg();                
                return;
            }
            
            if (_stateController.Events[i])
            {
                count++;
            }
            else
            {
                lockState = true;
            }
        }

        if (count == _rightStructOrder.Count)
        {
            Win();
        }
    }

    protected override void Win()
    {
        EndGame();
    }

    public override void ResetMg()
    {
        // Lose steps play first; only when they finish is the state cleared, the animator rebound
        // to its defaults and the saved steps reapplied.
        Executor.Execute(_loseSteps, gameObject, () =>
        {
            SetDefaultState();
            animator.Rebind();
            LoadGame();
        }); 
    }

    public override void SkipMg()
    {
        if (_skipRoutine == null)
        {
            // IsSkiped is saved first so reloading the puzzle mid-animation resumes the skip from
            // LoadSavedSteps.
            _stateController.IsSkiped = true; 
            SaveState();
            _skipRoutine = StartCoroutine(SkipAnimation());
        }   
    }
    
    private IEnumerator SkipAnimation()
    {
        // Done steps are passed over. For each undone step the coroutine waits until a completion
        // callback clears _isSkipAnimationPlaying, so the steps play one at a time.
        for (int i = 0; i < _rightStructOrder.Count; i++)
        {
            if (_stateController.Events[i] == false)
            {
                _isSkipAnimationPlaying = true;
                
                if (_rightStructOrder[i].DependsOnLight && _rightStructOrder[i].IsSun != _stateController.IsSun)
                {
                    ChangeLight(() =>
                    {
                        _isSkipAnimationPlaying = false;
                    });
                    yield return new WaitWhile(() => _isSkipAnimationPlaying);
                    _isSkipAnimationPlaying = true;
                }

                Executor.Execute(_rightStructOrder[i].Actions.ActionSteps, _rightStructOrder[i].Actions.gameObject, () =>
                {
                    _isSkipAnimationPlaying = false;
                });
                yield return new WaitWhile(() => _isSkipAnimationPlaying);
            }
        }

        CheckWin();
    }

    protected override void LoadGame()
    {
        LoadSavedSteps();
    }
    private void LoadSavedSteps()
    {
            // One list is reused per step, with animation steps stripped, so only the remaining
            // steps are loaded or reset; a step left with none is ignored.
            List<ActionStep> temp = new List<ActionStep>();
            for (int i = 0; i < _rightStructOrder.Count; i++)
            {
                temp.Clear();
                temp.AddRange(_rightStructOrder[i].Actions.ActionSteps);
                temp.RemoveAll(x => x.Steptype == STEPTYPE.PLAYANIMATION);
                if (temp.Count < 1)
                    continue;
                if (_stateController.Events[i])
                {
                    Executor.Load(temp);
                }
                else
                {
                    foreach (var item in temp)
                    {
                        Executor.ResetStep(item);
                    }
                }
            }

            temp.Clear();
            // The current light's steps are reapplied the same way.
            temp.AddRange(_stateController.IsSun ? _sun : _moon);
            temp.RemoveAll(x => x.Steptype == STEPTYPE.PLAYANIMATION);
            if (temp.Count > 0)
            {
                Executor.Load(temp);
            }

            // Resumes a skip that a reload interrupted; SkipMg does nothing while a skip coroutine
            // is already stored.
            if (_stateController.IsSkiped)
                SkipMg();
        
    }

    public void Save(int index)
    {
        // A step counts only if it ignores light or its light matches the current one; a sun step
        // done under the moon resets the puzzle.
        if(!_rightStructOrder[index].DependsOnLight || _rightStructOrder[index].DependsOnLight && _rightStructOrder[index].IsSun == _stateController.IsSun)
        {
            _stateController.SetDone(index);
            SaveState();
        }
        else
        {
            ResetMg();
        }
    }

    /// <summary>
    /// This overload takes a callback so the skip coroutine can wait for the light change; the
    /// public one only starts it.
    /// </summary>
    private void ChangeLight(Action onEndExecution)
    {
        _stateController.IsSun = !_stateController.IsSun;
        Executor.Execute(_stateController.IsSun ? _sun : _moon, gameObject, onEndExecution);
        SaveState();
    }
    public void ChangeLight()
    {
        _stateController.IsSun = !_stateController.IsSun;
        Executor.Execute(_stateController.IsSun ? _sun : _moon, gameObject);
        SaveState();
    }
}
