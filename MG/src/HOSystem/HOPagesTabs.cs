/*
 * Tabbed pages. Each page has a button that switches to it, and only the current tab's objects
 * stay active. Init wires the buttons, maps each page to every Transform under its objects, and
 * shows the starting tab without animation. Hints look first into an optional nested HOPagesBase
 * on the current tab and point at other tabs' buttons only when that finds nothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace HOSystem
{
    public class HOPagesTabs : HOPagesBase
    {
        [SerializeField]
        public PageForTabs[] Pages;

        [SerializeField]
        private AudioClip[] _buttonSounds = new AudioClip[0];

        public override void Init()
        {
            if(isInited) return;
            isInited = true;

            base.Init();

            for (int i = 0; i < Pages.Length; i++)
            {
                var button = Pages[i].Button.GetComponent<OnClickExecuteUnityEvent>();
                if (button == null)
                {
                    button = Pages[i].Button.AddComponent<OnClickExecuteUnityEvent>();
                }
                // The copy gives each listener its own index instead of the shared loop variable.
                int v = i;
                button.ExecutedUnityEvent.AddListener(() => 
                {
                    SwitchPage(v);
                    // The sound plays even when the clicked tab is already current.
                    Utilities.Helpers.PlayRandomEffectSoundFromArray(_buttonSounds);
                });
            }

            GameObjectsOnPages = new Dictionary<Page, List<Transform>>();

            for (int i = 0; i < Pages.Length; i++)
            {
                List<Transform> ts = new List<Transform>();
                foreach (var item in Pages[i].PageGameObjects)
                {
                    Transform[] tss = item.transform.GetComponentsInChildren<Transform>(true);
                    ts.AddRange(tss);
                }
                GameObjectsOnPages.Add(Pages[i], ts);
            }

            UpdatePage(false);
        }

        public override List<List<GameObject>> GetHintPositionsForObjects(List<GameObject> findObjects)
        {
            List<List<GameObject>> gos = new List<List<GameObject>>();
            // A nested page system on the current tab is asked first. It is optional and is
            // skipped when null.
            if (Pages[currentPageNumber].ChildHOPage != null)
            {
                gos.AddRange(Pages[currentPageNumber].ChildHOPage.GetHintPositionsForObjects(findObjects));
            }

            // Other tabs' buttons are used only when the child found nothing. On tab 0 with
            // targets on tabs 1 and 3, the result is [[button1],[button3]].
            if (gos.Count == 0)
            {
                for (int i = 0; i < Pages.Length; i++)
                {
                    if (i != currentPageNumber && IsPageHasAnyOfObject(Pages[i], findObjects))
                    {
                        List<GameObject> l = new List<GameObject>();
                        l.Add(Pages[i].Button);
                        gos.Add(l);
                    }
                }
            }
            return gos;
        }

        protected override void UpdatePage(bool isWithAnimation)
        {
            for (int i = 0; i < Pages.Length; i++)
            {
                foreach (var item in Pages[i].PageGameObjects)
                {
                    item.SetActive(i == currentPageNumber);
                }

                // In Single mode the buttons are left untouched. In SwapWhenSelected, Button shows
                // on the other tabs and SelectedButton shows on the current one.
                if(Pages[i].ButtonsMode == PageForTabs.ButtonsModeEnum.SwapWhenSelected)
                {
                    Pages[i].Button.SetActive(i != currentPageNumber);
                    Pages[i].SelectedButton.SetActive(i == currentPageNumber);
                }
            }

            // Nothing is animated here. The flag is only passed on to the base class.
            base.UpdatePage(isWithAnimation);
        }

        public void SwitchPage(int pageNumber)
        {
            // Clicking the current tab does not trigger an update.
            if (currentPageNumber != pageNumber)
            {
                currentPageNumber = pageNumber;
                UpdatePage(true);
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
        public class PageForTabs : Page
        {
            public ButtonsModeEnum ButtonsMode;
            public GameObject Button;
            public GameObject SelectedButton;
            /// <summary>
            /// A nested page system inside this tab. Here it is used only for hints.
            /// </summary>
            public HOPagesBase ChildHOPage;

            [Serializable]
            public enum ButtonsModeEnum
            {
                Single,
                SwapWhenSelected
            }
        }

        #endregion
    }
}
