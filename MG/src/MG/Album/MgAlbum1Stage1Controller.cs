/*
 * Runs a stage where every item must be tapped once. Each tap spawns a particle effect, swaps the
 * item's icons, records a 1 at the item's index in the state's Steps list and raises
 * OnStateUpdate. Steps holds one entry per item, in the same order as _items, and _clickedCount
 * tracks how many entries are non-zero. UpdateState rebuilds both the visuals and the count from a
 * stored state. The stage completes once the count reaches the item count, either from taps or
 * from Skip.
 */
using System;
using System.Collections;
using DG.Tweening;
using MG.Base;
using UnityEngine;

namespace MG.Album
{
    public class MgAlbum1Stage1Controller : AMgStageController<MgAlbum1StageState>
    {        
        [SerializeField] 
        private CanvasGroup _canvasGroup;
        [SerializeField] 
        private MgAlbum1Stage1Item[] _items;
        [SerializeField] 
        private ParticleSystem _clickFxPrefab;

        /// <summary>
        /// Equal to the number of non-zero Steps entries. UpdateState recounts it from zero,
        /// ProcessBubbleClick adds one per tap, and CheckWin compares it with the item count.
        /// </summary>
        private int _clickedCount;

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed = () => { };

        public override void Init()
        {
            foreach (MgAlbum1Stage1Item item in _items)
            {
                item.OnMouseClick += OnHandlerClick;
            }
        }

        public override IMgStageState GetDefaultState()
        {
            MgAlbum1StageState result = new MgAlbum1StageState();
            // One zero per item, so Steps indices line up with _items.
            for (int i = 0; i < _items.Length; i++)
            {
                result.Steps.Add(0);
            }
            return result;
        }

        public override void UpdateState(MgAlbum1StageState state)
        {
            _state = state;
            _clickedCount = 0;
            // Steps must have no more entries than _items, since each index is also used on
            // _items; any non-zero value counts as tapped.
            for (int i = 0; i < _state.Steps.Count; i++)
            {
                bool isClicked = _state.Steps[i] != 0;
                _items[i].SetClicked(isClicked, true);
                if (isClicked)
                {
                    _clickedCount++;
                }
            }
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            _canvasGroup.blocksRaycasts = isVisible;
            Tweener tweener = _canvasGroup.DOFade(isVisible ? 1f : 0f, 0.5f);
            // Hiding waits for the 0.5 s fade before calling onComplete; showing calls it at once
            // while the fade-in still runs.
            if (!isVisible)
            {
                tweener.OnComplete(() => { onComplete.Invoke(); });
            }
            else
            {
                onComplete.Invoke();
            }
        }

        public override void EndStage(Action onComplete)
        {
            base.EndStage(onComplete);
            // Hands onComplete to the base class, then slides the stage to world x -512 over 0.5
            // s.
            transform.DOMoveX(-512f, 0.5f);
        }

        public override bool CheckWin()
        {
            return _clickedCount == _items.Length;
        }

        public override IEnumerator Skip(bool isChained)
        {
            // Taps each remaining item 0.25 s apart and waits another 0.35 s. It then raises
            // completion directly, without the 0.5 s delay used after a manual tap.
            foreach (MgAlbum1Stage1Item item in _items)
            {
                if (item.IsClickable)
                {
                    ProcessBubbleClick(item);
                    yield return new WaitForSeconds(0.25f);
                }
            }

            yield return new WaitForSeconds(0.35f);

            if (CheckWin())
            {
                OnStageCompleted?.Invoke();
            }
        }

        private void OnHandlerClick(PointerEventsHandler handler)
        {
            MgAlbum1Stage1Item item = handler as MgAlbum1Stage1Item;
            // handler is one of the items subscribed in Init. Tapped items are ignored, so a
            // second tap neither respawns the effect nor adds to the count.
            if (!item.IsClickable)
            {
                return;
            }
            
            ProcessBubbleClick(item);
            
            if (CheckWin())
            {
                // The 0.5 s delay matches the 0.5 s icon fade, so completion is raised as the last
                // item's fade ends.
                DoAfterSeconds(OnStageCompleted, 0.5f);
            }
        }

        private void ProcessBubbleClick(MgAlbum1Stage1Item item)
        {
            int clickedIndex = Array.IndexOf(_items, item);
            
            // The effect is parented to the stage and placed at the item's world position;
            // SetActive(true) starts it even if the prefab is saved inactive.
            ParticleSystem clickFX = Instantiate(_clickFxPrefab, transform);
            clickFX.transform.position = item.transform.position;
            clickFX.gameObject.SetActive(true);
            
            item.SetClicked(true);
            // Writes into the state object the stage keeps, so OnStateUpdate listeners receive the
            // same instance that later taps go on editing.
            _state.Steps[clickedIndex] = 1;
            OnStateUpdate?.Invoke(_state);
            // The count rises on every call, so callers must only pass untapped items; the IsClickable
            // checks in the callers stop repeat taps.
            _clickedCount++;
        }

        private void DoAfterSeconds(Action action, float time)
        {
            StartCoroutine(DoAfterSecondsCoroutine(action, time));
        }

        private IEnumerator DoAfterSecondsCoroutine(Action action, float time)
        {
            yield return new WaitForSeconds(time);
            action?.Invoke();
        }
    }
}
