/*
 * Holds one swappable item's current and correct slot numbers and animates its selection by
 * scaling. Check compares the two numbers. Select and Unselect start coroutines that grow the item
 * from 1 to about 1.1 or shrink it back. Both share one flag, so an animation started while
 * another runs is dropped.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class InteractiveSwapItem : MonoBehaviour
{
    [SerializeField] private int _rightPosition;
    [SerializeField] private int _currentPosition;

    private bool _isCoroutineRunning;

    public int RightPosition { get => _rightPosition; private set => _rightPosition = value; }
    public int CurrentPosition { get => _currentPosition; set => _currentPosition = value; }

    public void Select()
    {
        StartCoroutine(SelectCoroutine());
    }

    public void Unselect()
    {
        StartCoroutine(UnselectCoroutine());
    }

    public bool Check()
    {
        return _currentPosition == _rightPosition;
    }

    private IEnumerator SelectCoroutine()
    {
        if (_isCoroutineRunning) { yield break; }
        _isCoroutineRunning = true;

        // Starts from 1 whatever the current scale is and adds Time.deltaTime each frame. At 60
        // frames per second that takes about six frames, and the loop stops at the first value not
        // below 1.1.
        Vector3 scale = new Vector3(1, 1, 1);
        while (transform.localScale.x < 1.1f)
        {
            scale.x += Time.deltaTime;
            scale.y += Time.deltaTime;
            transform.localScale = scale;

            yield return null;
        }
        _isCoroutineRunning = false;
    }

    private IEnumerator UnselectCoroutine()
    {
        if (_isCoroutineRunning) { yield break; }
        _isCoroutineRunning = true;

        // Mirrors SelectCoroutine, starting from 1.1 and stopping at the first scale not above 1.
        Vector3 scale = new Vector3(1.1f, 1.1f, 1);
        while (transform.localScale.x > 1f)
        {
            scale.x -= Time.deltaTime;
            scale.y -= Time.deltaTime;
            transform.localScale = scale;

            yield return null;
        }
        _isCoroutineRunning = false;
    }
}
