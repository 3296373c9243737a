/*
 * Places a tutorial arrow on the line from a back position to a target, just outside a box around
 * the target, and rotates it along that line. Init sizes the box from the mask's scaled half width
 * and height. A looping animation then nudges the arrow back and forth toward the back position.
 */
using System.Collections;
using UnityEngine;

public class TutorialArrowController : MonoBehaviour
{
    public bool _doNotCalculatePosition;

    private Vector3 _backPosition;
    private Vector3 _targetPosition;
    private float _offsetX;
    private float _offsetY;

    private void Awake()
    {
        StartCoroutine(ArrowAnimation());
    }

    public void Init(Transform mask, Rect maskSize, Vector3 targetPos, Vector3 backPos)
    {
        _offsetX = mask.localScale.x * maskSize.width * 0.5f;
        _offsetY = mask.localScale.y * maskSize.height * 0.5f;
        _targetPosition = targetPos;
        _backPosition = backPos;
        if (!_doNotCalculatePosition && (_targetPosition != Vector3.zero))
        {
            CalculatePosition(_backPosition, _targetPosition);
        }
    }

    private void CalculatePosition(Vector3 back, Vector3 target)
    {
        float distance = Vector3.Distance(back, target);
        // Starts 10 units short of the target and steps back 15 units at a time until the point is
        // outside the box; e.g. a distance of 200 tries 190, then 175, then 160.
        Vector3 newPosition = Vector3.MoveTowards(back, target, distance - 10);
        while (IsIntersect(newPosition))
        {
            distance -= 15;
            newPosition = Vector3.MoveTowards(back, target, distance);
        }
        gameObject.transform.position = newPosition;

        float deltaY = back.y - target.y;
        float deltaX = back.x - target.x;
        // Atan only spans -90 to 90 degrees, so 180 is added when back lies left of the target;
        // e.g. back (0,0) and target (10,10) give 45 + 180 = 225.
        float angle = (Mathf.Atan(deltaY / deltaX)) * 180 / Mathf.PI;
        angle = back.x >= target.x ? angle : angle + 180;
        gameObject.transform.rotation = Quaternion.Euler(0, 0, angle);
    }

    private bool IsIntersect(Vector3 point)
    {
        // The point counts as inside when it lies within the half-size box around the target on
        // both axes.
        float targetX = (_targetPosition.x >= point.x) ? _targetPosition.x - _offsetX : _targetPosition.x + _offsetX;
        float targetY = (_targetPosition.y >= point.y) ? _targetPosition.y - _offsetY : _targetPosition.y + _offsetY;
        bool conditionX = (_targetPosition.x >= point.x) ? point.x > targetX : targetX > point.x;
        bool conditionY = (_targetPosition.y >= point.y) ? point.y > targetY : targetY > point.y;
        return conditionX && conditionY;
    }

    private IEnumerator ArrowAnimation()
    {
        float offset = 0;
        float direction = 1;
        while (true)
        {
            // Offset runs 1,2,3,4,0,-1,-2,-3,-4,0 and repeats, where positive steps move toward
            // back and negative ones move away, one step per 0.1 s of real time.
            offset = (offset + 1 * direction) % 5;
            if (offset == 0)
            {
                direction = -direction;
            }
            gameObject.transform.position = Vector2.MoveTowards(gameObject.transform.position, _backPosition, offset);
            yield return new WaitForSecondsRealtime(0.1f);
        }
    }
}
