/*
 * Base for shared stage progress, where Clear resets one stage's portion.
 */
using UnityEngine;

public abstract class MgStageStateController
{
    public abstract void Clear(int indexOfStage);

}
