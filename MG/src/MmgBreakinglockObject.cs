/*
 * Drags a physics body along one axis toward the mouse while a valid pointer button is held, then
 * freezes it and reports the release. OnPointerDown makes the body dynamic with continuous
 * collision detection, so it collides with neighbours instead of passing through them. While the
 * flag is set, FixedUpdate sets its velocity from the mouse offset on the chosen axis. OnPointerUp
 * zeroes the velocity, makes the body kinematic again and raises OnDragEnd so a listener can
 * record where it stopped.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using Utilities;

public class MmgBreakinglockObject: MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    [SerializeField] private DragDirection _dragDirection;
    [SerializeField] private Vector2 _startPosition;
    [SerializeField] private Vector2 _skipPosition;
    
    private Rigidbody2D _rigidBody;
    private bool _isDragging;
    
    public Vector2 StartPosition => _startPosition;
    public Vector2 SkipPosition => _skipPosition;

    public event Action<MmgBreakinglockObject> OnDragEnd;

    private void Start()
    {
        _rigidBody = GetComponent<Rigidbody2D>();
    }

    private void FixedUpdate()
    {
        if (_isDragging)
        {
            Vector2 mousePosition = Helpers.GetMouseWorldPosition2D();
            // Speed is five times the offset, so a mouse 2 units to the right gives 10 units per
            // second, and the speed shrinks as the body closes in on the pointer.
            switch (_dragDirection)
            {
                case DragDirection.Horizontal:
                    // Mouse position is in world space, so it is compared to the world position.
                    _rigidBody.velocity = new Vector3((mousePosition.x - transform.position.x) * 5, 0);
                    break;
                case DragDirection.Vertical:
                    _rigidBody.velocity = new Vector3(0, (mousePosition.y - transform.position.y) * 5);
                    break;
            }
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (!DragDropHelpMethods.IsValidDragButton(eventData))
            return;
        
        _isDragging = false;
        _rigidBody.velocity = Vector2.zero;
        _rigidBody.bodyType = RigidbodyType2D.Kinematic;
        OnDragEnd?.Invoke(this);
    }
    
    public void OnPointerDown(PointerEventData eventData)
    {
        if (!DragDropHelpMethods.IsValidDragButton(eventData))
            return;
            
        _isDragging = true;
        _rigidBody.bodyType = RigidbodyType2D.Dynamic;
        _rigidBody.collisionDetectionMode = CollisionDetectionMode2D.Continuous;
    }
    
    private enum DragDirection
    {
        Horizontal,
        Vertical
    }
}
