/*
 * On entering an Animator state, starts the named Spine animation once on track 0 of the same
 * object's SkeletonAnimation, at the given speed.
 */
using Spine.Unity;
using UnityEngine;

public class SpineAnimationController : StateMachineBehaviour
{
    public string animationName;
    public float speed;
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.GetComponent<SkeletonAnimation>().state.SetAnimation(0, animationName, false).TimeScale = speed;
    }
}
