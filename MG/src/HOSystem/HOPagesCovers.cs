/*
 * Runs a set of cover pages that the player opens by clicking each page's button, with a cap on
 * how many can be open at once. Init wires every page button to OpenPage, maps each page to every
 * Transform under its page objects, and applies the starting state without animation. OpenPage
 * records the index in _openedPagesNumbers and calls UpdatePage(true), which starts a coroutine.
 * The coroutine plays open or close effects for each page whose state changed and holds the
 * LockController lock until every effect has reported back. The hint and object queries read the
 * same list of opened indices.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace HOSystem
{
    public class HOPagesCovers : HOPagesBase
    {
        [SerializeField]
        private int _maxOpenedPagesCount = 2;
        [SerializeField]
        private PageForCovers[] _pages;

        /// <summary>
        /// Indices into _pages that should be open. UpdatePage compares this list against each
        /// page's IsOpened flag to decide which effects to run.
        /// </summary>
        private List<int> _openedPagesNumbers = new List<int>();

        public override void Init()
        {
            // The guard stops a second Init from adding duplicate click listeners and from
            // re-adding dictionary keys, which Dictionary.Add rejects with an exception.
            if(isInited) return;
            isInited = true;

            base.Init();

            for (var i = 0; i < _pages.Length; i++)
            {
                // Page Init loads the close effects, so every page starts visually closed before
                // the final UpdatePage runs.
                _pages[i].Init(this);
                var button = _pages[i].Button.GetComponent<OnClickExecuteUnityEvent>();
                if(button == null)
                {
                    button = _pages[i].Button.AddComponent<OnClickExecuteUnityEvent>();
                }
                // A C# for-loop variable is shared across iterations. Without this copy, every
                // listener would see the final value _pages.Length.
                int v = i;
                button.ExecutedUnityEvent.AddListener(() => 
                {
                    OpenPage(v);
                });
            }

            GameObjectsOnPages = new Dictionary<Page, List<Transform>>();

            for (int i = 0; i < _pages.Length; i++)
            {
                List<Transform> ts = new List<Transform>();
                foreach (var item in _pages[i].PageGameObjects)
                {
                    // Passing true includes inactive children and the item's own Transform, so
                    // objects on closed covers still count as being on their page.
                    Transform[] tss = item.transform.GetComponentsInChildren<Transform>(true);
                    ts.AddRange(tss);
                }
                GameObjectsOnPages.Add(_pages[i], ts);
            }

            UpdatePage(false);

        }

        /// <summary>
        /// Returns the button of each closed page that holds any target object, each button in its
        /// own one-item list. Open pages add nothing.
        /// </summary>
        public override List<List<GameObject>> GetHintPositionsForObjects(List<GameObject> findObjects)
        {
            List<List<GameObject>> gos = new List<List<GameObject>>();
            if (gos.Count == 0)
            {
                for (int i = 0; i < _pages.Length; i++)
                {
                    if (!_openedPagesNumbers.Contains(i) && IsPageHasAnyOfObject(_pages[i], findObjects))
                    {
                        List<GameObject> l = new List<GameObject>();
                        l.Add(_pages[i].Button);
                        gos.Add(l);
                    }
                }
            }
            return gos;
        }

        protected override void UpdatePage(bool isWithAnimation)
        {
            // Without animation, states are applied instantly through the Load effects; with
            // animation the coroutine does the work.
            if (isWithAnimation)
            {
                StartCoroutine(UpdatePagesCoroutine());
            }
            else
            {
                for (int i = 0; i < _pages.Length; i++)
                {
                    var need = _openedPagesNumbers.Contains(i);

                    // Only pages whose wanted state differs from IsOpened get effects, so
                    // unchanged pages are left as they are.
                    if (need && !_pages[i].IsOpened)
                    {
                        _pages[i].LoadOpenEffects();
                    }
                    else if (!need && _pages[i].IsOpened)
                    {
                        _pages[i].LoadCloseEffects();
                    }

                    _pages[i].IsOpened = need;
                }
                base.UpdatePage(false);
            }
        }

        public IEnumerator UpdatePagesCoroutine()
        {
            // The lock is taken before any effect starts and is released only after every effect
            // has called back.
            LockController.Instance.Lock(this);

            // Counts effects in flight. Each Show call adds one and its completion callback
            // subtracts one.
            int waitCount = 0;
            for (int i = 0; i < _pages.Length; i++)
            {
                var need = _openedPagesNumbers.Contains(i);

                if (need && !_pages[i].IsOpened)
                {
                    waitCount++;
                    _pages[i].ShowOpenEffects(() => { waitCount--; });
                }
                else if (!need && _pages[i].IsOpened)
                {
                    waitCount++;
                    _pages[i].ShowCloseEffects(() => { waitCount--; });
                }

                // IsOpened is set at once, before the effects finish, so the flags already
                // describe the target state while the effects play.
                _pages[i].IsOpened = need;
            }


            // If no page changed, waitCount is already 0 and the wait ends immediately.
            yield return new WaitWhile(() => { return waitCount != 0; });

            LockController.Instance.UnLock(this);
            // base.UpdatePage runs only after the lock is released.
            base.UpdatePage(true);
        }

        public void OpenPage(int pageNumber)
        {
            // Clicking a page that is already open does nothing.
            if (!_openedPagesNumbers.Contains(pageNumber))
            {
                if(_openedPagesNumbers.Count >= _maxOpenedPagesCount)
                {
                    _openedPagesNumbers.Clear();
                }
                _openedPagesNumbers.Add(pageNumber);
                UpdatePage(true);
            }
        }

        public override bool IsAnyPageHasAnyOfObject(List<GameObject> gameObjects)
        {
            bool isFind = false;
            for (int i = 0; i < _pages.Length; i++)
            {
                if(IsPageHasAnyOfObject(_pages[i], gameObjects))
                {
                    isFind = true;
                    break;
                }
            }
            return isFind;
        }
        public override bool IsCurrentPageHasAnyOfObject(List<GameObject> gameObjects)
        {
            bool isFind = false;
            for (int i = 0; i < _pages.Length; i++)
            {
                // Only open pages are searched. An object on a closed cover does not count as
                // current.
                if (_openedPagesNumbers.Contains(i))
                {
                    if (IsPageHasAnyOfObject(_pages[i], gameObjects))
                    {
                        isFind = true;
                        break;
                    }
                }
            }
            return isFind;
        }

        #region Subclasses

        [Serializable]
        public class PageForCovers : Page
        {
            private HOPagesCovers _hOPagesCovers;
            /// <summary>
            /// Not serialized, so every session starts with the flag false. This matches the closed
            /// state that Init loads.
            /// </summary>
            [NonSerialized]
            public bool IsOpened;
            public GameObject Button;
            public AdditionalHideEffectsList OpenEffects = new AdditionalHideEffectsList();
            public AdditionalHideEffectsList CloseEffects = new AdditionalHideEffectsList();

            public void Init(HOPagesCovers hOPagesCovers)
            {
                _hOPagesCovers = hOPagesCovers;
                LoadCloseEffects();
            }

            public void ShowOpenEffects(Action functionEnd)
            {
                // The owning component is passed with a null second argument. functionEnd is
                // forwarded so the coroutine's counter can drop.
                OpenEffects.Show(_hOPagesCovers, null, true, functionEnd);
            }

            public void LoadOpenEffects()
            {
                OpenEffects.Load();
            }
            public void ShowCloseEffects(Action functionEnd)
            {
                CloseEffects.Show(_hOPagesCovers, null, true, functionEnd);
            }
            public void LoadCloseEffects()
            {
                CloseEffects.Load();
            }
        }

        #endregion
    }
}
