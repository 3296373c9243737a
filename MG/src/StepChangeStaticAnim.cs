/*
 * Adds or removes a named static animation state on an object's ChangeStaticAnimationHelper. The
 * object may be inactive, so it and its ancestors are switched on one by one until it is active in
 * the hierarchy. The helper is then called, and each recorded activeSelf is restored in the same
 * child-to-parent order. Load simply runs Execute again.
 */
using UnityEngine;
using System.Collections.Generic;

public class StepChangeStaticAnim : IStepExecutor
{
    public void Execute(ActionStep toSet)
    {
        if (!TryValidateStepAndGetAnimator(toSet, out Animator animator, out ChangeStaticAnimationHelper helper))
        {
            return;
        }

        List<bool> objStates = new List<bool>();
        GameObject obj = toSet.Obj;
        // Walks up from the object, switching each level on and recording its own flag. For
        // example, with an active object under an inactive parent and grandparent, three entries
        // are stored: true, false, false.
        while (!toSet.Obj.activeInHierarchy)
        {
            objStates.Add(obj.activeSelf);
            obj.SetActive(true);
            obj = obj.transform.parent.gameObject;
        }
        helper.AddState(toSet.String1, toSet.Bool);

        obj = toSet.Obj;
        // Restores the flags from the object upward, in the same order they were recorded.
        for (int i = 0; i < objStates.Count; i++)
        {
            obj.SetActive(objStates[i]);
            obj = obj.transform.parent.gameObject;
        }

        toSet.IsDone = true;
    }

    /// <summary>
    /// Requires a name, an Animator and a ChangeStaticAnimationHelper on the object. It warns and
    /// returns false at the first one missing.
    /// </summary>
    private bool TryValidateStepAndGetAnimator(ActionStep step, out Animator animator, out ChangeStaticAnimationHelper helper)
    {
        animator = null;
        helper = null;

        if (step.String1 == string.Empty)
        {
            Debug.LogWarning($"{GetType()}: provide an animationName to play");
            return false;
        }

        if (step.Obj == null || !step.Obj.TryGetComponent<Animator>(out Animator anim))
        {
            Debug.LogWarning($"{GetType()}: provide an object with animator to play");
            return false;
        }

        if (step.Obj == null || !step.Obj.TryGetComponent<ChangeStaticAnimationHelper>(out ChangeStaticAnimationHelper changeAnimHelper))
        {
            Debug.LogWarning($"{GetType()}: provide an object with ChangeStaticAnimationHelper to play");
            return false;
        }

        animator = anim;
        helper = changeAnimHelper;
        return true;
    }

    public void Load(ActionStep toLoad)
    {
        Execute(toLoad);
    }

    /// <summary>
    /// Works like Execute but removes the state instead of adding it, and does not mark the step
    /// done.
    /// </summary>
    public void ResetStep(ActionStep toSet)
    {
        Animator animator = toSet.Obj.GetComponent<Animator>();
        ChangeStaticAnimationHelper changeAnimHelper = toSet.Obj.GetComponent<ChangeStaticAnimationHelper>();

        if (!animator)
        {
            Debug.LogWarning("StepSetAnimatorBool(reset): provide an object with animator to play");
            return;
        }

        if (toSet.String1 == "")
        {
            Debug.LogWarning("StepSetAnimatorBool(reset): provide an Bool name to set");
            return;
        }

        List<bool> objStates = new List<bool>();
        GameObject obj = toSet.Obj;
        while (!toSet.Obj.activeInHierarchy)
        {
            objStates.Add(obj.activeSelf);
            obj.SetActive(true);
            obj = obj.transform.parent.gameObject;
        }
        changeAnimHelper.RemoveState(toSet.String1, toSet.Bool);

        obj = toSet.Obj;
        for (int i = 0; i < objStates.Count; i++)
        {
            obj.SetActive(objStates[i]);
            obj = obj.transform.parent.gameObject;
        }
    }
}
