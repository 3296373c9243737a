/*
 * Shows one page at a time from a strip of pages laid out under a shared root object; switching
 * moves the root to the chosen page's PosX/PosY. The left and right buttons call SwitchPage, which
 * clamps the index and calls UpdatePage. An animated move holds both the LockController lock and
 * _isPageSwapLock until it arrives, so clicks during a swap are ignored. While moving, every
 * page's objects are active; on arrival only the current page stays active. The optional
 * page-number text is refreshed, and the arrow buttons are hidden at either end.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace HOSystem
{
    public class HOPagesScroll : HOPagesBase
    {
        [SerializeField]
        private GameObject _rootObject;
        [SerializeField]
        private GameObject _leftButton;
        [SerializeField]
        private GameObject _rightButton;
        /// <summary>
        /// Array order is the navigation order. The left button steps toward index 0 and the right
        /// button toward the last index.
        /// </summary>
        [SerializeField]
        public PageForScroll[] Pages;
        [SerializeField]
        private AudioClip[] _buttonSounds = new AudioClip[0];
        /// <summary>
        /// Duration passed to AnimateLocalPosition for an animated swap.
        /// </summary>
        [SerializeField]
        private float _timePageSwap = 0.2f;
        /// <summary>
        /// True while an animated swap is running. SwitchPage ignores input until the move's
        /// completion callback clears it.
        /// </summary>
        private bool _isPageSwapLock;
        [SerializeField]
        private TextMeshProUGUI _numberPageText;
        [SerializeField]
        private NumberPageTextMode _numberPageTextMode = NumberPageTextMode.currentNumberSlashPageCount;

        public override void Init()
        {
            if (isInited) return;
            isInited = true;
            base.Init();

            {
                // The bare block only scopes the ls and rs variables.
                var ls = _leftButton.GetComponent<OnClickExecuteUnityEvent>();
                if (ls == null)
                {
                    ls = _leftButton.AddComponent<OnClickExecuteUnityEvent>();
                }
                ls.ExecutedUnityEvent.AddListener(() =>
                {
                    SwitchPage(false);
                    // The sound plays even when SwitchPage changes nothing, for example at an end
                    // of the strip or during a swap.
                    Utilities.Helpers.PlayRandomEffectSoundFromArray(_buttonSounds);
                });

                var rs = _rightButton.GetComponent<OnClickExecuteUnityEvent>();
                if (rs == null)
                {
                    rs = _rightButton.AddComponent<OnClickExecuteUnityEvent>();
                }
                rs.ExecutedUnityEvent.AddListener(() =>
                {
                    SwitchPage(true);
                    Utilities.Helpers.PlayRandomEffectSoundFromArray(_buttonSounds);
                });
            }

            GameObjectsOnPages = new Dictionary<Page, List<Transform>>();

            for (int i = 0; i < Pages.Length; i++)
            {
                List<Transform> ts = new List<Transform>();
                foreach (var item in Pages[i].PageGameObjects)
                {
                    // Inactive children are collected too; Init's UpdatePage runs afterwards,
                    // so whatever is inactive at this point is still registered for its page.
                    Transform[] tss = item.transform.GetComponentsInChildren<Transform>(true);
                    ts.AddRange(tss);
                }
                GameObjectsOnPages.Add(Pages[i], ts);
            }

            UpdatePage(false);
        }

        /// <summary>
        /// Points the player to the left button if any earlier page holds a target and to the right
        /// button if any later page does. Each button is added at most once, left first. With 5
        /// pages, current page 2 and targets on pages 0 and 4, the result is [[left],[right]].
        /// </summary>
        public override List<List<GameObject>> GetHintPositionsForObjects(List<GameObject> findObjects)
        {
            List<List<GameObject>> gos = new List<List<GameObject>>();
            bool[] founds = new bool[Pages.Length];
            for (int i = 0; i < Pages.Length; i++)
            {
                // The current page is excluded, so its own objects never produce a hint.
                if (i != currentPageNumber && IsPageHasAnyOfObject(Pages[i], findObjects))
                {
                    founds[i] = true;
                }
                else
                {
                    founds[i] = false;
                }
            }

            bool isLeftFind = false;
            for (int i = 0; i < currentPageNumber; i++)
            {
                if (founds[i])
                {
                    isLeftFind = true;
                    break;
                }
            }

            if (isLeftFind)
            {
                List<GameObject> gos1 = new List<GameObject>();
                gos1.Add(_leftButton);
                gos.Add(gos1);
            }

            bool isRightFind = false;
            for (int i = currentPageNumber + 1; i < Pages.Length; i++)
            {
                if (founds[i])
                {
                    isRightFind = true;
                    break;
                }
            }

            if (isRightFind)
            {
                List<GameObject> gos1 = new List<GameObject>();
                gos1.Add(_rightButton);
                gos.Add(gos1);
            }

            return gos;
        }

        protected override void UpdatePage(bool isWithAnimation)
        {
            // The target keeps the root's current z and takes x and y from the current page.
            Vector3 endPos = _rootObject.transform.localPosition;
            endPos.x = Pages[currentPageNumber].PosX;
            endPos.y = Pages[currentPageNumber].PosY;

            // Runs on arrival. It snaps to the exact position, then leaves only the current page's
            // objects active.
            Action functionEnd = () =>
            {
                _rootObject.transform.localPosition = endPos;
                for (int i = 0; i < Pages.Length; i++)
                {
                    foreach (var item in Pages[i].PageGameObjects)
                    {
                        item.SetActive(i == currentPageNumber);
                    }
                }
                base.UpdatePage(isWithAnimation);
            };

            // Every page is activated before the move so neighbouring pages stay visible while the
            // strip slides.
            for (int i = 0; i < Pages.Length; i++)
            {
                foreach (var item in Pages[i].PageGameObjects)
                {
                    item.SetActive(true);
                }
            }

            if (isWithAnimation)
            {
                _isPageSwapLock = true;
                LockController.Instance.Lock(this);
                // Starts from the root's present position, so the slide begins from wherever the
                // root currently sits.
                ProgramAnimationsManager.AnimateLocalPosition(_rootObject.transform, _rootObject.transform.localPosition, endPos, _timePageSwap, () => 
                {
                    _isPageSwapLock = false;
                    LockController.Instance.UnLock(this);
                    functionEnd();
                });
            }
            else
            {
                functionEnd();
            }

            // The text and buttons update immediately, before an animated move has finished.
            UpdateNumberPageText();
            UpdateButtons();
        }

        private void UpdateNumberPageText()
        {
            if (_numberPageText != null)
            {
                if(_numberPageTextMode == NumberPageTextMode.currentNumber)
                {
                    _numberPageText.text = (currentPageNumber + 1).ToString();
                }
                else if(_numberPageTextMode == NumberPageTextMode.currentNumberSlashPageCount)
                {
                    // For example, index 1 of 3 pages shows "2/3".
                    _numberPageText.text = (currentPageNumber + 1).ToString() + "/" + Pages.Length.ToString();
                }
            }
        }
        private void UpdateButtons()
        {
            // With a single page, both buttons are hidden.
            _leftButton.SetActive(currentPageNumber > 0);
            _rightButton.SetActive(currentPageNumber < Pages.Length - 1);
        }

        public void SwitchPage(bool isIncrement)
        {
            if (!_isPageSwapLock)
            {
                int old = currentPageNumber;
                if (isIncrement)
                {
                    currentPageNumber++;
                }
                else
                {
                    currentPageNumber--;
                }

                // Clamps at the ends. Incrementing on the last page returns the index to the same
                // value, old equals current, and no update happens.
                if (currentPageNumber >= Pages.Length)
                {
                    currentPageNumber = Pages.Length - 1;
                }
                else if (currentPageNumber < 0)
                {
                    currentPageNumber = 0;
                }

                if (old != currentPageNumber)
                {
                    UpdatePage(true);
                }
            }
        }

        public override bool IsAnyPageHasAnyOfObject(List<GameObject> gameObjects)
        {
            bool isFind = false;
            for (int i = 0; i < Pages.Length; i++)
            {
                if (IsPageHasAnyOfObject(Pages[i], gameObjects))
                {
                    isFind = true;
                    break;
                }
            }
            return isFind;
        }
        public override bool IsCurrentPageHasAnyOfObject(List<GameObject> gameObjects)
        {
            return IsPageHasAnyOfObject(Pages[currentPageNumber], gameObjects);
        }

        #region Subclasses

        [Serializable]
        public class PageForScroll : Page
        {
            /// <summary>
            /// Local x and y the root object is moved to while this page is current.
            /// </summary>
            public float PosX;
            public float PosY;
        }

        private enum NumberPageTextMode
        {
            currentNumber,
            currentNumberSlashPageCount
        }

        #endregion
    }
}
