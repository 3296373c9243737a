/*
 * Moves a mask to the pointer on every unpaused frame and can hide the cursor outside the
 * interface. It also fades the darkness, its hole and the light together with DOTween, optionally
 * locking input until the darkness fade completes.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class TorchController : MonoBehaviour
{
    [SerializeField] private Transform _mask;
    [SerializeField] private SpriteRenderer _darkness;
    [SerializeField] private SpriteRenderer _darknessHole;
    [SerializeField] private SpriteRenderer _light;
    [SerializeField] private bool _hideCursor = false;

    private void OnEnable()
    {
        // OnDisable stops all coroutines, so re-enabling does not stack follow loops.
        StartCoroutine(FollowCursor());
    }

    public void SwitchDarknessSlowly(float newLightValue, float speed, bool toLockInput)
    {
        if (toLockInput)
        {
            LockController.Instance.Lock(this);
        }

        // speed is passed as the fade duration in seconds, and all three renderers fade to the
        // same alpha.
        _darknessHole.DOFade(newLightValue, speed);
        _light.DOFade(newLightValue, speed);
        _darkness.DOFade(newLightValue, speed).OnComplete(() => LockController.Instance.UnLock(this));
    }

    private IEnumerator FollowCursor()
    {
        while (true)
        {
            if (!TimeManager.Pause)
            {
                if (_hideCursor && !CursorManager.Instance.IsOverInterface)
                {
                    Cursor.visible = false;
                }
                _mask.position = DragDropHelpMethods.GetPointerPosition();
            }
            yield return null;
        }
    }

    private void OnDisable()
    {
        StopAllCoroutines();
    }
}
