/*
 * Drives one piece of a sequential drag-and-drop stage. It fades in at its start coordinates and
 * is dragged through the shared drag system. On release it either completes its stage by
 * triggering the matching drop zone and hiding itself, or returns home and makes its stage play
 * the wrong-drop steps.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DragObjectSequentialPuzzle : DragObjectBase
{
    [SerializeField] protected Vector3 _startCoordinates;
    [SerializeField] protected AudioClip _startDragSound;
    [SerializeField] private AudioClip _endDragSound;
    [SerializeField] private SequentialDragAndDropStage _stageParent;

    public virtual void Init()
    {
        Image image = GetComponent<Image>();
        image.color = new Color(255, 255, 255, 0);
        transform.localPosition = _startCoordinates;
        image.DOFade(1, 0.3f);
    }

    public override void CheckBehavior()
    {
        StaticInstance<AudioSystem>.Instance.PlayEffectSound(_endDragSound);

        for (int i = 0; i < _intersections.Count; i++)
        {
            DropZoneSequentialPuzzle dropZone = _intersections[i].GetComponent<DropZoneSequentialPuzzle>();
            if (dropZone && dropZone.ObjectToWaitingFor == this)
            {
                dropZone.ExecuteSteps();
                // The piece is hidden once the matching zone's steps start, so it is never moved
                // back to its start.
                gameObject.SetActive(false);
                return;
            }
        }

        if (_currentLayer)
        {
            transform.SetParent(_currentLayer);
        }
        transform.localPosition = _startCoordinates;

        // Reached only when no intersected zone expects this piece; _stageParent must be assigned
        // for this call.
        _stageParent.ExecuteStageWrongSteps();
    }

    public override void OnPointerDown(PointerEventData eventData)
    {
        if (_dragLayer)
        {
            transform.SetParent(_dragLayer);
        }
        StaticInstance<AudioSystem>.Instance.PlayEffectSound(_startDragSound);
        BaseDragNDrop.StartDrag(this);
        // Requires a PointerEnterHandler on the same object, whose focus highlight is hidden as
        // soon as a drag begins.
        gameObject.GetComponent<PointerEnterHandler>().FocusObject.SetActive(false);
    }
}
