/*
 * Plays a named Spine animation on track 0 as an action step: String1 is the animation name, Obj
 * the target and Bool the loop flag. A looping animation completes the step at once. A non-looping
 * one takes the lock and starts a coroutine on the Executor, which polls until the track entry
 * completes or Obj is destroyed or disabled. An Interrupt on the entry stops that coroutine
 * instead. Either path unsubscribes, unlocks and marks the step done, while Load restores the pose
 * without playing.
 */
using System.Collections;
using Spine;
using Spine.Unity;
using UnityEngine;
using Utilities;

public class StepPlaySpineAnimationExecutor : IStepExecutor
{
    #region StepMethods
    public void Execute(ActionStep toPlay)
    {
        if (toPlay.String1 == "")
        {
            Log.Warning(Log.LogType.TechDesign, "Provide an animation name to play");
            return;
        }
        if (toPlay.Obj == null)
        {
            Log.Warning(Log.LogType.TechDesign, "Provide a GameObject with SkeletonAnimation or SkeletonGraphic(UI) to play");
            return;
        }
        
        // Looks the component up by its Spine interface, so either a world skeleton or a UI
        // skeleton graphic on Obj can be used.
        IAnimationStateComponent animationStateComponent = toPlay.Obj.GetComponent<IAnimationStateComponent>();

        if (!SpineUtils.TryFindAnimation(animationStateComponent, toPlay.String1, out Spine.Animation anim, toPlay.Obj))
        {
            // A missing animation still completes the step, so it is not left pending.
            OnAnimationNotFound(toPlay);
            return;
        }
        
        TrackEntry entry = animationStateComponent.AnimationState.SetAnimation(trackIndex: 0, animation: anim, loop: toPlay.Bool);
        entry.TrackTime = entry.AnimationStart;

        if (!toPlay.Bool)
        {
            // The lock is keyed on this executor instance and is released in OnCompleted on both
            // the complete path and the interrupt path.
            LockController.Instance.Lock(this);
            // Declared before both handlers so the interrupt handler can capture it; it is
            // assigned once StartCoroutine returns.
            Coroutine waitComplete = null;
            // Interrupt fires when another animation replaces this entry on the track, so a later
            // SetAnimation on track 0 ends this step early.
            entry.Interrupt += InterruptedAnimation;
            
            // Stops the polling coroutine so OnComplete cannot run a second time, then finishes
            // the step through the shared unlock path.
            void InterruptedAnimation(TrackEntry trackEntry)
            {
                entry.Interrupt -= InterruptedAnimation;
                Executor.Instance.StopCoroutine(waitComplete);
                Log.Warning(Log.LogType.Developer, "Animation was interrupted!", toPlay.Obj);
                OnCompleted(toPlay); 
            }
            // Runs when the coroutine's polling ends; it only needs to drop the interrupt
            // subscription before finishing the step.
            void OnComplete()
            {
                entry.Interrupt -= InterruptedAnimation;
                OnCompleted(toPlay); 
            }
            
            waitComplete = Executor.Instance.StartCoroutine(WaitComplete(toPlay, entry, onComplete: OnComplete));
            return;
        }

        // A looping step doesn't wait: it is marked done as soon as the animation is set.
        toPlay.IsDone = true;
    }

    /// <summary>
    /// Restores the pose on load without playing; Bool is the loop flag here too, so a looping
    /// animation is sampled at its start and any other at its end.
    /// </summary>
    public void Load(ActionStep step)
    {
        // Load reads the skeleton interface, not the animation-state interface used by Execute.
        ISkeletonAnimation component = step.Obj.GetComponent<ISkeletonAnimation>();

        bool animationSampled = SpineUtils.SampleAnimationAtStartEnd(component, animationName: step.String1, isLooped: step.Bool);
        
        if (!animationSampled)
        {
            OnAnimationNotFound(step);
            return;
        }
        
        step.IsDone = true;
    }

    /// <summary>
    /// Shared by Execute and Load: it releases this executor's lock and still marks the step done,
    /// so the step does not stay pending.
    /// </summary>
    private void OnAnimationNotFound(ActionStep toPlay)
    {
        LockController.Instance.UnLock(this);
        toPlay.IsDone = true;
    }

    /// <summary>
    /// Polls once per frame. Unity's overloaded null check treats a destroyed Obj as null, which
    /// ends the loop, and so does deactivation; both cases are logged but still call onComplete.
    /// </summary>
    private IEnumerator WaitComplete(ActionStep step, TrackEntry trackEntry, System.Action onComplete)
    {
        while (step.Obj != null && step.Obj.activeInHierarchy && !trackEntry.IsComplete)
        {
            yield return null;
        }
        if (step.Obj == null)
        {
            Log.Warning(Log.LogType.Developer, "PlaySpineAnimation step was interrupted, cause Obj was destroyed!");
        }
        else if (!step.Obj.activeInHierarchy)
        {
            Log.Warning(Log.LogType.Developer, "PlaySpineAnimation step was interrupted, cause Obj was disabled! " + step.Obj, step.Obj);
        }
        onComplete?.Invoke();
    }

    #endregion

    #region Help Methods

    /// <summary>
    /// Checks LockController.Instance before unlocking and only logs when it is null; the step is
    /// marked done either way.
    /// </summary>
    private void OnCompleted(ActionStep step)
    {
        if (LockController.Instance != null)
        {
            LockController.Instance.UnLock(this);
        }
        else
        {
            Log.Warning(Log.LogType.Developer, "Something strange is happening! LockController is null during Execution Step");
        }
        step.IsDone = true;
    }

    #endregion
}
