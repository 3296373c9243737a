/*
 * Moves a loupe and its mask to the pointer each frame while enabled and not paused. It offsets
 * the content under the mask by the opposite of the mask's local movement. It can hide the system
 * cursor while the pointer is not over the interface.
 */
using System.Collections;
using UnityEngine;

public class LoupeController : MonoBehaviour
{
    [SerializeField] private Transform _loupe;
    [SerializeField] private Transform _mask;
    [SerializeField] private Transform _underMaskRoot;
    [SerializeField] private bool _hideCursor;

    private Vector3 _maskStartLocalPosition;
    private Vector3 _underMaskRootStartLocalPosition;

    void Awake()
    {
        // The starting local positions are the reference for the offset: if the mask moves +2 in
        // local x, the root ends 2 units below its own start in x.
        _maskStartLocalPosition = _mask.localPosition;
        _underMaskRootStartLocalPosition = _underMaskRoot.localPosition;
    }

    void OnEnable()
    {
        StartCoroutine(FollowCursor());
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

                _loupe.position = DragDropHelpMethods.GetPointerPosition();
                _mask.position = _loupe.position;
                _underMaskRoot.localPosition = _underMaskRootStartLocalPosition +
                                               (_maskStartLocalPosition - _mask.localPosition);
            }

            yield return null;
        }
    }
    void OnDisable()
    {
        // Stops the follow loop so that re-enabling starts exactly one new loop.
        StopAllCoroutines();
    }
}
