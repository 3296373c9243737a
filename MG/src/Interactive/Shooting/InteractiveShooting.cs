/*
 * Runs a shooting puzzle in which each area in _areasToClick must be hit once. While the pointer
 * is over the backscreen, a drag coroutine moves _dragObject to the pointer. CheckStopDrag is
 * passed as the coroutine's second callback: it marks the first overlapped area as hit, turns on
 * that area's win-step object and saves. Progress lives in _state.AreasState (0 not hit, 1 hit),
 * stored as JSON under the game object's name and restored in Start. A separate rigidbody follows
 * the pointer's x in FixedUpdate. The win is checked on load and after each area's win step
 * completes.
 */
using DG.Tweening;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

namespace Interactive.Shooting
{
/// <summary>
/// Interactive with shooting at areas.
/// </summary>
public class InteractiveShooting : InteractiveManager
{
    [SerializeField] private Transform _dragObject;
    [SerializeField] private GameObject _dragBackscreen;
    [SerializeField] private Rigidbody2D _bottomDragObject;

    [SerializeField] private Collider2D[] _areasToClick;

    /// <summary>
    /// Indexed in parallel with _areasToClick: the object at the same index is activated when that
    /// area is hit, so this array needs at least as many entries.
    /// </summary>
    [SerializeField] private OnEnableEvent[] onEnableWithWinSteps;

    InteractiveShootingState _state;
    private Coroutine _dragCoroutine;

    private string _interactiveName;

    /// <summary>
    /// Hints the first area whose state is still 0; returns null once every area has been hit.
    /// </summary>
    public override List<GameObject> GetHintObject()
    {
        //If not all areas are clicked,
        //Highlight the first not clicked area.
        int indexOfNotClickedArea = System.Array.IndexOf(_state.AreasState, 0);
        if (indexOfNotClickedArea != -1)
        {
            List<GameObject> hintObject = new List<GameObject>();
            hintObject.Add(_areasToClick[indexOfNotClickedArea].gameObject);

            return hintObject;
        }

        return null;
    }

    private void Start()
    {
        _state = new InteractiveShootingState();

        _interactiveName = gameObject.name;

        if (SaverAdapter.HasKey(_interactiveName))
        {
            // A saved state replaces the fresh one; its AreasState must hold one entry per area,
            // because LoadInteractiveState indexes it up to _areasToClick.Length.
            _state = JsonConvert.DeserializeObject<InteractiveShootingState>(SaverAdapter.GetString(_interactiveName));
        }
        else
        {
            _state.AreasState = new int[_areasToClick.Length];
        }

        LoadInteractiveState();

        if (CheckWin())
        {
            Win();
        }
    }

    private void LoadInteractiveState()
    {
        for (int i = 0; i < _areasToClick.Length; i++)
        {
            // An area saved as hit keeps its collider off, so it cannot be overlapped and counted
            // again.
            _areasToClick[i].enabled = _state.AreasState[i] != 1;
        }
    }

    private void FixedUpdate()
    {
        Vector2 pointerPosition = DragDropHelpMethods.GetPointerPosition();

        Vector2 currentObjectPosition = _bottomDragObject.transform.position;

        float difference = pointerPosition.x - currentObjectPosition.x;

        // Speed grows with the square of the horizontal gap but keeps its sign: a gap of 2 gives
        // 2/5*2 = 0.8, and a gap of -10 gives -20. Vertical velocity is always 0.
        _bottomDragObject.velocity = new Vector2(Mathf.Abs(difference) / 5.0f * difference, 0);
    }

    private void UpdateObjectPosition(DRAGTYPE dragType)
    {
        // The cursor stays hidden while the drag object stands in for it; OnExitFromBackscreen
        // shows it again.
        Cursor.visible = false;

        _dragObject.position = DragDropHelpMethods.GetPointerPosition();
    }

    private void CheckStopDrag(DRAGTYPE dragType)
    {
        List<Collider2D> overLapList = new List<Collider2D>();
        _dragObject.GetComponent<Collider2D>().OverlapCollider(new ContactFilter2D().NoFilter(), overLapList);

        foreach (Collider2D currentCollider in overLapList)
        {
            int areaIndex = System.Array.IndexOf(_areasToClick, currentCollider);
            if (areaIndex != -1)
            {
                _areasToClick[areaIndex].enabled = false;
                _state.AreasState[areaIndex] = 1;

                // The win check waits for this area's win step to finish. The handler unsubscribes
                // itself so that a later completion of the same step does not run it again.
                void OnWinActionCompletion()
                {
                    onEnableWithWinSteps[areaIndex].OnEnableEventComplete -= OnWinActionCompletion;

                    if (CheckWin())
                    {
                        Win();
                    }
                }
                onEnableWithWinSteps[areaIndex].OnEnableEventComplete += OnWinActionCompletion;

                onEnableWithWinSteps[areaIndex].gameObject.SetActive(true);

                SaveState();
                // At most one area counts per call, even when several overlap.
                break;
            }
        }
    }

    /// <summary>
    /// Also called from Win, so it must work when no drag is running; the null check covers that
    /// case.
    /// </summary>
    public void OnExitFromBackscreen()
    {
        if (_dragCoroutine != null)
        {
            StopCoroutine(_dragCoroutine);
            _dragCoroutine = null;
        }

        Cursor.visible = true;
        _dragObject.gameObject.SetActive(false);

    }

    public void OnEnterOnBackscreen()
    {
        // The coroutine is kept so that OnExitFromBackscreen can stop it.
        _dragCoroutine = StartCoroutine(DragDropHelpMethods.DragCoroutine(UpdateObjectPosition, CheckStopDrag));
        _dragObject.gameObject.SetActive(true);
    }

    private void SaveState()
    {
        SaverAdapter.SetString(_interactiveName, JsonConvert.SerializeObject(_state));
        SaverAdapter.Save();
    }

    private bool CheckWin()
    {
        // The puzzle is won when no area is left at 0; with no areas at all, this is true at once.
        return Array.IndexOf(_state.AreasState, 0) == -1;
    }

    private void Win()
    {
        _dragBackscreen.SetActive(false);
        OnExitFromBackscreen();
        _bottomDragObject.gameObject.SetActive(false);
        _winAction.SetActive(true);
    }
}
}
