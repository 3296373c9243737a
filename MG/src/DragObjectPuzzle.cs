/*
 * Makes a puzzle piece that fades in at its start coordinates and is moved through the shared drag
 * system while held. On release it either hands itself to the drop zone that is waiting for it or
 * goes back to its start position. When the zone matches, the puzzle controller snaps the piece
 * into place.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DragObjectPuzzle : DragObjectBase
{
    [SerializeField] protected Vector3 _startCoordinates;
    [SerializeField] protected AudioClip _startDragSound;
    [SerializeField] private AudioClip _endDragSound;

    public virtual void Init()
    {
        Image image = GetComponent<Image>();
        // The image starts fully transparent, and DOFade raises its alpha to 1 over 0.3 seconds
        // after the piece is already at its start coordinates.
        image.color = new Color(255, 255, 255, 0);
        transform.localPosition = _startCoordinates;
        image.DOFade(1, 0.3f);
    }

    public override void CheckBehavior()
    {
        StaticInstance<AudioSystem>.Instance.PlayEffectSound(_endDragSound);

        for (int i = 0; i < _intersections.Count; i++)
        {
            DropZonePuzzle dropZone = _intersections[i].GetComponent<DropZonePuzzle>();
            // The first intersected zone that expects this exact piece wins, and returning here
            // leaves positioning to the zone and controller.
            if (dropZone && dropZone.ObjectToWaitingFor == this)
            {
                dropZone.ExecuteSteps();
                return;
            }
        }

        if (_currentLayer)
        {
            // On a miss the piece goes back under its resting parent before localPosition is
            // reset, so the start coordinates are read in that parent's space.
            transform.SetParent(_currentLayer);
        }
        transform.localPosition = _startCoordinates;
    }

    public override void OnPointerDown(PointerEventData eventData)
    {
        if (_dragLayer)
        {
            transform.SetParent(_dragLayer);
        }
        StaticInstance<AudioSystem>.Instance.PlayEffectSound(_startDragSound);
        BaseDragNDrop.StartDrag(this);
    }
}
