/*
 * Plays a named clip on the step object's Animator and finishes the step after the clip's length.
 * While it plays, this executor holds the LockController lock and inactive ancestors are switched
 * on. A coroutine on InterfaceController waits out the clip, marks the step done, restores the
 * ancestors' active flags and unlocks. On load the clip jumps straight to its end instead of
 * playing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Класс проигрывает анимацию из animatior-а указанного object-а
/// </summary>
public class StepPlayAnimationExecutor : IStepExecutor
{
    public void Execute(ActionStep toPlay)
    {
        if (!TryValidateStepAndGetAnimator(toPlay, out Animator animator))
        {
            return;
        }

        LockController.Instance.Lock(this);
        List<bool> objStates = new List<bool>();

        GameObject obj = toPlay.Obj;
        // Switches the object and its ancestors on, upward, until the object is active in the
        // hierarchy, recording each one's own flag so it can be restored.
        while (!toPlay.Obj.activeInHierarchy)
        {
            objStates.Add(obj.activeSelf);
            obj.SetActive(true);
            obj = obj.transform.parent.gameObject;
        }

        animator.enabled = true;
        // The wait length comes from the clip whose name equals String1, so the state name and the
        // clip name must match. If no clip matches, the step ends at once and the lock is
        // released.
        AnimationClip clip = System.Array.Find(animator.runtimeAnimatorController.animationClips, c => c.name == toPlay.String1);

        if (clip)
        {
            float animationLength = clip.length;

            // Layer -1 and normalized time 0 restart the state from its beginning.
            animator.Play(toPlay.String1, -1, 0);

            InterfaceController.Instance.StartCoroutine(AnimateCoroutine(toPlay, animationLength, objStates));
        }
        else
        {
            Log.Warning(Log.LogType.TechDesign, $"Animation clip {toPlay.String1} not found!", toPlay.Obj);
            toPlay.IsDone = true;
            LockController.Instance.UnLock(this);
        }
    }

    private bool TryValidateStepAndGetAnimator(ActionStep step, out Animator animator)
    {
        animator = null;

        if (step.String1 == string.Empty)
        {
            Log.Warning(Log.LogType.TechDesign, $"Provide an animationName to play", null);
            return false;
        }

        if (step.Obj == null || !step.Obj.TryGetComponent<Animator>(out Animator anim))
        {
            Log.Warning(Log.LogType.TechDesign, "Provide an object with animator to play", null);
            return false;
        }

        animator = anim;
        return true;
    }

    public void Load(ActionStep step)
    {
        if (!TryValidateStepAndGetAnimator(step, out Animator animator))
        {
            return;
        }

        // An active, enabled Animator jumps to normalized time 1 and updates at once. Otherwise
        // the clip's last frame is sampled directly onto the object.
        if (step.Obj.activeInHierarchy && animator.enabled)
        {
            animator.Play(step.String1, -1, 1);
            animator.Update(0);
        }
        else
        {
            var clip = System.Array.Find(animator.runtimeAnimatorController.animationClips, c => c.name == step.String1);
            if (clip && !clip.empty)
            {
                clip.SampleAnimation(step.Obj, clip.length);
            }
            else
            {
                Log.Warning(Log.LogType.TechDesign, $"Animation clip {step.String1} not found or empty!", step.Obj);
            }
        }

        step.IsDone = true;
    }

    /// <summary>
    /// Корутина, ждущая, когда анимация проиграется
    /// </summary>
    private IEnumerator AnimateCoroutine(ActionStep toPlay, float animationLength, List<bool> objectsStates)
    {
        // IsDone is set before the ancestors are switched back and the lock is released.
        yield return Executor.Instance.StartCoroutine(WaitForSecondsHelper.WaitRoutine(animationLength));

        toPlay.IsDone = true;

        GameObject obj = toPlay.Obj;
        for (int i = 0; i < objectsStates.Count; i++)
        {
            obj.SetActive(objectsStates[i]);
            obj = obj.transform.parent.gameObject;
        }

        LockController.Instance.UnLock(this);
    }
}
