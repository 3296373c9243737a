/*
 * Queues achievement and collectible popups and hands each one to a free AchievementsViewSlot,
 * checking one slot per frame. Init must run first so every slot records its resting position and
 * width. While a dialogue runs, the canvas group stops taking raycasts, so the slots can't be
 * hovered or clicked.
 */
using DialogueSystem;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AchievementsViewController : MonoBehaviour
{
    [SerializeField]
    private CanvasGroup _canvasGroup;
    [SerializeField]
    private List<AchievementsViewSlot> _slots;

    [SerializeField]
    private GameObject _root;

    private Queue<AchievementDataSlot> _queue = new Queue<AchievementDataSlot>();

    private bool _isCoroutineStart;

    public List<AchievementsViewSlot> Slots { get => _slots; private set => _slots = value; }

    public GameObject Root { get => _root; private set => _root = value; }

    public void Init()
    {
        foreach (var slot in _slots)
        {
            slot.Init();
        }
    }

    public void ShowAchievement(AchievementDataSlot data)
    {
        _queue.Enqueue(data);
        // The flag stops a second coroutine from starting while one is already draining the queue.
        if (!_isCoroutineStart)
        {
            _isCoroutineStart = true;
            if (EditionManager.Instance.CurrentEdition != EditionType.DemoEdition
                    && EditionManager.Instance.CurrentEdition != EditionType.StandardDemoEdition)
                StartCoroutine(ShowCoroutine());
        }
    }

    IEnumerator ShowCoroutine()
    {
        int i = 0;

        while (_queue.Count > 0)
        {
            // Round-robin: one slot is checked per frame and gets the next item if it is idle.
            // With three slots and slot 0 busy, the item goes to slot 1 on the second frame.
            if (!_slots[i].IsShown)
            {
                _slots[i].Show(_queue.Dequeue());
            }
            i = (i < _slots.Count - 1) ? ++i : 0;
            yield return null;
        }

        _isCoroutineStart = false;
    }

    private void OnEnable()
    {
        // The static events are subscribed only while the view is enabled and removed in
        // OnDisable.
        DialogueManagerWrapper.OnDialogueStart += OnDialogueDialogueStart;
        DialogueManagerWrapper.OnDialogueFinish += OnDialogueFinish;
    }

    private void OnDisable()
    {
        DialogueManagerWrapper.OnDialogueStart -= OnDialogueDialogueStart;
        DialogueManagerWrapper.OnDialogueFinish -= OnDialogueFinish;
    }

    private void OnDialogueFinish()
    {
        _canvasGroup.blocksRaycasts = true;
    }

    private void OnDialogueDialogueStart()
    {
        _canvasGroup.blocksRaycasts = false;
    }
}
