/*
 * Plays a hint effect on its parent only when the parent's name matches TargetName; otherwise it
 * raises OnAnimationEnd and destroys itself at once. TargetName has to be set before Start runs.
 * Animate waits for the hint clip's length, swaps to the end effect, waits until that effect is
 * deactivated and then raises the event. OnDisable also raises the event, so listeners may receive
 * it more than once for the same instance.
 */
using System;
using System.Collections;
using UnityEngine;

public class HintAnimationController : MonoBehaviour
{
    [SerializeField] private GameObject vfxHint;
    [SerializeField] private GameObject vfxHintEnd;

    public event Action<HintAnimationController> OnAnimationEnd;
    private string _targetName;

    public string TargetName
    {
        get => _targetName;
        set => _targetName = value;
    }

    private void Start()
    {
        if (transform.parent.name == _targetName)
        {
            Animator animator = vfxHint.GetComponent<Animator>();
            // The clip length is read from the controller's clips by the name "vfx_hint", so the
            // animator needs a clip with exactly that name.
            var length = Array.Find(animator.runtimeAnimatorController.animationClips, c => c.name == "vfx_hint").length;

            vfxHint.SetActive(true);
            animator.Play("vfx_hint", 0, 0);

            StartCoroutine(Animate(length));
        }
        else
        {
            OnAnimationEnd?.Invoke(this);
            Destroy(gameObject);
        }
    }

    public void SetLayer(int index)
    {
        // Puts both hint particles and the hint sprite in the same sorting order.
        vfxHint.GetComponent<ParticleSystem>().GetComponent<Renderer>().sortingOrder = index;
        vfxHint.transform.GetChild(0).GetComponent<SpriteRenderer>().sortingOrder = index;
        vfxHintEnd.GetComponent<ParticleSystem>().GetComponent<Renderer>().sortingOrder = index;
    }

    private IEnumerator Animate(float animationLength)
    {
        yield return new WaitForSeconds(animationLength);

        vfxHint.SetActive(false);
        vfxHintEnd.SetActive(true);

        // Waits until the end effect's own active flag turns false.
        yield return new WaitWhile(() => vfxHintEnd.activeSelf);

        OnAnimationEnd?.Invoke(this);
    }

    void OnDisable()
    {
        OnAnimationEnd?.Invoke(this);
    }
}
