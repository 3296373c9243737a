/*
 * Zooms through a tree of HOPagesZoomPage grid pages. Clicking a page's button scales and moves
 * _zoomableObject so that page fills the main page's area, and the return button zooms back out
 * one level. The current page is stored as a path in _ids of (row, column) pairs from _mainPage,
 * and GetCurrentPage walks that path. UpdatePage hides the whole tree, computes the scale and
 * offset, and tweens with DOTween under the lock. When the tween completes, it shows the current
 * page's objects and its children's buttons.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace HOSystem
{
    public class HOPagesZoom : HOPagesBase
    {
        [SerializeField] 
        private AudioClip[] _buttonSounds = new AudioClip[0];
        [SerializeField]
        private Transform _zoomableObject;
        [SerializeField]
        private HOPagesZoomPage _mainPage;
        [SerializeField]
        private Button _returnButton;
        [SerializeField]
        private float _zoomAnimationTime = 1f;
        /// <summary>
        /// Holds row/column pairs from the main page, and an empty list means the main page. For
        /// example, [1,0,2,2] is _mainPage.ChildPages[1,0].ChildPages[2,2].
        /// </summary>
        private List<int> _ids = new List<int>();

        public override void Init()
        {
            if (isInited) return;
            isInited = true;

            base.Init();

            // Recursively gives every page in the tree its path and wires its button to
            // OnClickPageButton.
            _mainPage.Init(this);

            _returnButton.onClick.AddListener(OnClickReturnButton);

            UpdatePage(false);
        }


        /// <summary>
        /// Returns the buttons of the current page's children that contain targets. If there are
        /// none, it returns the return button once, provided any child of the main page has
        /// targets. When the current page is the main page, the fallback searches the same children
        /// and so adds nothing.
        /// </summary>
        public override List<List<GameObject>> GetHintPositionsForObjects(List<GameObject> findObjects)
        {
            List<List<GameObject>> gos = new List<List<GameObject>>();
            HOPagesZoomPage page = GetCurrentPage();
            
            for (int i = 0; i < page.RowCount; i++)
            {
                for (int j = 0; j < page.ColumnCount; j++)
                {
                    if (page.ChildPages[i,j].IsPageHasAnyOfObject(findObjects))
                    {
                        List<GameObject> l = new List<GameObject>();
                        l.Add(page.ChildPages[i, j].Button);
                        gos.Add(l);
                    }
                }
            }
            
            if (gos.Count == 0)
            {
                for (int i = 0; i < _mainPage.RowCount; i++)
                {
                    for (int j = 0; j < _mainPage.ColumnCount; j++)
                    {
                        if (_mainPage.ChildPages[i, j].IsPageHasAnyOfObject(findObjects))
                        {
                            List<GameObject> l = new List<GameObject>();
                            l.Add(_returnButton.gameObject);
                            gos.Add(l);
                            break;
                        }
                    }

                    if (gos.Count > 0) break;
                }
            }
            
            return gos;
        }

        protected override void UpdatePage(bool isWithAnimation)
        {
            // The whole tree is hidden first, so after the update only the current page's content
            // is shown.
            _mainPage.ButtonSetActiveWithChildPages(false);
            _mainPage.GameObjectsSetActiveWithChildPages(false);

            HOPagesZoomPage page = GetCurrentPage();

            System.Action endFunction = () =>
            {
                page.GameObjectsSetActive(true);
                for (int i = 0; i < page.RowCount; i++)
                {
                    for (int j = 0; j < page.ColumnCount; j++)
                    {
                        // Only the direct children's buttons are shown. Their objects stay hidden
                        // until the player zooms into them.
                        page.ChildPages[i, j].ButtonSetActive(true);
                    }
                }
                base.UpdatePage(isWithAnimation);
            };

            // Scale is the main size divided by the page size. A main width of 100 and a page
            // width of 50 give an x scale of 2.
            Vector3 scale = new Vector3(_mainPage.Width / page.Width, _mainPage.Height / page.Height, 1f);
            // The page's centre in main-page space is negated and then scaled, because the
            // zoomable object's content moves scaled. A page at (20,10) with scale 2 gives a
            // position of (-40,-20).
            var a = -_mainPage.transform.InverseTransformPoint(page.transform.position);
            Vector3 pos = new Vector3(a.x * scale.x, a.y * scale.y, 0);

            if (isWithAnimation)
            {
                LockController.Instance.Lock(this);

                Utilities.Helpers.PlayRandomEffectSoundFromArray(_buttonSounds);
                _zoomableObject.DOLocalMove(pos, _zoomAnimationTime);
                // Both tweens use the same duration, but only the scale tween's OnComplete unlocks
                // and shows the content.
                _zoomableObject.DOScale(scale, _zoomAnimationTime).OnComplete(
                    () =>
                    {
                        LockController.Instance.UnLock(this);
                        endFunction();
                    });
            }
            else
            {
                _zoomableObject.localScale = scale;
                _zoomableObject.localPosition = pos;
                endFunction();
            }
        }

        public HOPagesZoomPage GetCurrentPage()
        {
            HOPagesZoomPage page = _mainPage;
            for (int i = 0; i < _ids.Count; i+=2)
            {
                page = page.ChildPages[_ids[i], _ids[i+1]];
            }
            return page;
        }

        public void OnClickReturnButton()
        {
            if (_ids != null && _ids.Count > 0)
            {
                // Removes the last pair, the column and then the row, which goes up one level. At
                // the main page the list is empty and nothing happens.
                _ids.RemoveAt(_ids.Count - 1);
                _ids.RemoveAt(_ids.Count - 1);
                UpdatePage(true);
            }
        }

        public void OnClickPageButton(List<int> ids)
        {
            // Copies the list so that editing _ids never changes the list captured by a page
            // button's listener.
            _ids = new List<int>(ids);
            UpdatePage(true);
        }

        public override bool IsAnyPageHasAnyOfObject(List<GameObject> gameObjects)
        {
            // The main page's search recurses, so this covers the whole tree.
            return _mainPage.IsPageHasAnyOfObject(gameObjects);
        }
        public override bool IsCurrentPageHasAnyOfObject(List<GameObject> gameObjects)
        {
            return GetCurrentPage().IsPageHasAnyOfObject(gameObjects);
        }
    }
}
