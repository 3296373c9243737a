/*
 * Runs the strategy guide UI. All chapters' pages are flattened into one ordered list, filtered
 * for the demo edition and numbered. Headline, next and previous buttons are wired to navigate
 * through that list. The current position is an index into the list, with -1 meaning the contents
 * panel. It is written through SaverAdapter on every change, so the guide reopens where it was
 * left. Awake runs Initialize and then Load, and Unload removes the listeners again. The game is
 * paused while the guide is enabled and unpaused when it is disabled, unless the application is
 * quitting.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace StrategyGuide
{
    public class StrategyGuideController : MonoBehaviour, GameSystems.IGameSystem
    {
        [Header("Buttons")]
        [SerializeField] private List<Button> _setHeadLines = new List<Button>();
        [SerializeField] private Button _nextPage;
        [SerializeField] private Button _previousPage;
        /// <summary>
        /// Stores the current page index, or -1 for the contents panel.
        /// </summary>
        private const string SAVE_CURRENT_PAGE_KEY = "strategy_guide_page";
        
        [Header("Panels")] 
        [SerializeField] private Transform _buttonsPanel;
        [SerializeField] private Transform _chaptersParent;
        [SerializeField] private GameObject _startPanel;

        [Header("Collections")] 
        [SerializeField] private List<Chapter> _setChapters = new List<Chapter>();
        [SerializeField] private List<Page> _allPages = new List<Page>();
        
        [Header("Misc")] 
        [SerializeField] private MessageWindowController _messageWindow;
        [SerializeField] private GameObject _imagesBackScreen;
        [SerializeField] private BigImage _zoomImage;

        private bool _isQuitting = false;
        /// <summary>
        /// Index into _allPages, or -1 while the contents panel is shown.
        /// </summary>
        private int _currentPageIndex;
        
        public List<Button> SetHeadLines => _setHeadLines;
        public List<Chapter> SetChapters => _setChapters;
        public Transform ButtonsPanel => _buttonsPanel;
        public Transform ChaptersParent => _chaptersParent;
        public GameObject ImagesBackScreen => _imagesBackScreen;
        public BigImage ZoomImage => _zoomImage;
        public bool IsInitialized { get; private set; }
        public bool IsLoaded { get; private set; }

        public void Initialize()
        {
            InitializePages();
            InitializeButtons();
            // When the key was never saved, the value defaults to -1.
            _currentPageIndex = SaverAdapter.CommonPlayerGetInt(SAVE_CURRENT_PAGE_KEY,-1);
            // With no saved page the guide stays on the contents.
            if (_currentPageIndex == -1)                
            {                
                IsInitialized = true;
                return;
            }
            _startPanel.SetActive(false);
            // A stored index that is out of range for the current page list is turned into the
            // contents panel by OpenPage.
            OpenPage(_currentPageIndex);
            IsInitialized = true;
        }
        public void Load()
        {
            IsLoaded = true;
        }    
        /// <summary>
        /// RemoveAllListeners drops every runtime listener, not only those added by
        /// InitializeButtons. Initialize must run again before the buttons work, and calling it
        /// twice without Unload adds duplicate listeners.
        /// </summary>
        public void Unload()
        {
            foreach (Button button in SetHeadLines)
            {
                button.onClick.RemoveAllListeners();
            }
            _nextPage.onClick.RemoveAllListeners();
            _previousPage.onClick.RemoveAllListeners();

            IsLoaded = false;
        }
        private void OnDestroy()
        {
            Unload();
        }

        private void Awake()
        {
            Initialize();
            Load();
        }
        private void OnEnable()
        {
            // Without an InterfaceController the guide still opens, but time is not paused.
            if (InterfaceController.Instance == null)
            {
                Log.Warning(Log.LogType.Developer,"No instance of InterfaceController found", this);
                return;
            }
            TimeManager.Pause = true;
        }
        private void InitializeButtons()
        {
            // Headline button i opens chapter i, so _setChapters must be in the same order and
            // have at least as many entries as _setHeadLines.
            for (var i = 0; i < _setHeadLines.Count; i++)
            {
                // Copied per iteration so each lambda captures its own index instead of the shared
                // loop variable.
                var setIndex = i;

                if (EditionManager.Instance.CurrentEdition == EditionType.CollectorsDemoEdition && !_setChapters[i].EnableInDemo)
                {                   
                    // Demo-locked headline buttons are hidden and get no listener.
                    _setHeadLines[i].gameObject.SetActive(false);
                }
                else
                {
                    _setHeadLines[i].onClick.AddListener(() => OnHeadlineButtonClick(setIndex));
                }       
            }
            // From the contents panel (-1) this opens page 0. Past the last page, OpenPage returns
            // to the contents panel.
            _nextPage.onClick.AddListener(() =>
            {
                var currentPageIndex = _currentPageIndex;
                OpenPage(currentPageIndex + 1);
            });
            _previousPage.onClick.AddListener(() =>
            {
                var currentPageIndex = _currentPageIndex;
                // Going back from the contents panel wraps to the last page.
                if (currentPageIndex == -1)
                {
                    OpenPage(_allPages.Count - 1);
                }
                else
                {
                    OpenPage(currentPageIndex - 1);
                }
            });
        }
        public void InitializePages()
        {
            // The list is rebuilt from scratch on every call, so the numbering always matches the
            // current edition.
            _allPages.Clear();
            foreach(Chapter chapter in _setChapters)
            {
                // Full editions take every page. The demo takes only pages of demo-enabled
                // chapters that are not individually disabled.
                if (EditionManager.Instance.CurrentEdition != EditionType.CollectorsDemoEdition)
                {
                    _allPages.AddRange(chapter.Pages);                    
                }
                else if(EditionManager.Instance.CurrentEdition == EditionType.CollectorsDemoEdition && chapter.EnableInDemo)
                {
                    foreach(Page page in chapter.Pages)
                    {
                        if (!page.DisabledInDemo)
                        {
                            _allPages.Add(page);
                        }
                    }
                }
            }
            for(int i = 0; i < _allPages.Count; i++)
            {
                // Numbering starts at 2: index 0 shows "2" and index 4 shows "6".
                _allPages[i].PageNumber.text = (i+2).ToString();
            }
        }
        private void OnHeadlineButtonClick(int index)
        {
            var passedChapter = SetChapters[index];

            // A demo-locked chapter opens the localized "Full version" message instead of its
            // pages.
            if (EditionManager.Instance.CurrentEdition == EditionType.CollectorsDemoEdition && !passedChapter.EnableInDemo)
            {
                _messageWindow.Open(LocalizationController.GetLocalizedString("Settings", "Full version"), true, null, null);
            }
            else if (passedChapter.Pages.Count > 0)
            {
                // Every chapter and page is hidden first, so only the chosen chapter's first page
                // ends up visible.
                HideChapters();
                OpenChapter(passedChapter);
            }
            else
            {
                Log.Warning(Log.LogType.Developer, $"Tried to open chapter {passedChapter} first page, but there are no pages!", passedChapter);
            }
        }
        private void OpenPage(int pageIndex)
        {
            HideCurrentPage();
            // Any out-of-range index, including -1 and Count, shows the contents panel and stores
            // -1.
            if (pageIndex < 0 || pageIndex > _allPages.Count - 1)
            {
                _startPanel.SetActive(true);
                _currentPageIndex = -1;
                SaveCurrentPageIndex(_currentPageIndex);
                return;
            }
            // The direction is taken before the index is overwritten, so the demo search below
            // knows which way to look.
            bool forward = _currentPageIndex < pageIndex;
            _currentPageIndex = pageIndex;

            // In the demo, a page whose chapter is locked is skipped in favour of the nearest page
            // in the travel direction whose chapter is enabled. For example, moving forward to
            // index 3 with chapters of pages 3–4 locked and page 5 enabled lands on 5.
            if (EditionManager.Instance.CurrentEdition == EditionType.CollectorsDemoEdition && !_allPages[_currentPageIndex].SetChapter.EnableInDemo)
            {
                // Holds the index found by the search, or -1 if there is none.
                int emptyPagesInARow = -1;
                if (forward)
                {
                    for (int i = _currentPageIndex + 1; i < _allPages.Count; i++)
                    {
                        if (_allPages[i].SetChapter.EnableInDemo)
                        {
                            emptyPagesInARow = i;
                            break;
                        }
                    }
                }
                else
                {
                    for (int i = _currentPageIndex - 1; i >= 0; i--)
                    {
                        if (_allPages[i].SetChapter.EnableInDemo)
                        {
                            emptyPagesInARow = i;
                            break;
                        }
                    }
                }
                // With no eligible page in that direction, the guide falls back to the contents
                // panel.
                if (emptyPagesInARow == -1)
                {
                    _startPanel.SetActive(true);
                    _currentPageIndex = -1;
                    SaveCurrentPageIndex(_currentPageIndex);
                    return;
                }
                _currentPageIndex = emptyPagesInARow;
            }

            var page = _allPages[_currentPageIndex];
            // Both the page's chapter object and the page itself are activated.
            page.SetChapter.gameObject.SetActive(true);
            page.gameObject.SetActive(true);
            SaveCurrentPageIndex(_currentPageIndex);
        }
        private void OpenChapter(Chapter passedChapter)
        {
            HideCurrentPage();
            passedChapter.gameObject.SetActive(true);
            // Prefers the chapter's first page that is present in _allPages, skipping
            // demo-excluded pages. Otherwise it falls back to Pages[0], which requires the chapter
            // to have at least one page; both callers check this.
            var firstPage = passedChapter.Pages.FirstOrDefault(p => _allPages.Contains(p)) ?? passedChapter.Pages[0];
            firstPage.gameObject.SetActive(true);
            // Becomes -1 only when no page of the chapter is in _allPages.
            _currentPageIndex = _allPages.IndexOf(firstPage);
            SaveCurrentPageIndex(_currentPageIndex);
        }
        public void OnGeneralTipsClick()
        {
            // The first chapter in _setChapters serves as the general tips chapter.
            HideCurrentPage();
            var passedChapter = SetChapters.FirstOrDefault();
            if (passedChapter == null || passedChapter.Pages.Count <= 0)
            {
                return;
            }
            OpenChapter(passedChapter);
        }
        public void OnContentsClick()
        {
            HideCurrentPage();
            _startPanel.SetActive(true);
            _currentPageIndex = -1;
            SaveCurrentPageIndex(_currentPageIndex);

        }
        private void HideCurrentPage()
        {
            _startPanel.SetActive(false);
            // With an out-of-range index there is no page to hide beyond the start panel.
            if (_currentPageIndex < 0 || _currentPageIndex > _allPages.Count - 1)
            {
                return;
            }
            var page = _allPages[_currentPageIndex];
            page.SetChapter.gameObject.SetActive(false);
            page.gameObject.SetActive(false);
        }
        private void HideChapters()
        {
            _startPanel.SetActive(false);
            foreach(Chapter chapter in SetChapters)
            {
                foreach(Page page in chapter.Pages)
                {
                    page.gameObject.SetActive(false);
                }
                chapter.gameObject.SetActive(false);
            }
        }

        #region Save
        /// <summary>
        /// Every change is written and saved at once, so the position survives an unexpected exit.
        /// </summary>
        private void SaveCurrentPageIndex(int pageIndex)
        {
            SaverAdapter.CommonPlayerSetInt(SAVE_CURRENT_PAGE_KEY, pageIndex);
            SaverAdapter.Save();
        }
        #endregion

        void OnDisable()
        {
            // Unity calls OnApplicationQuit before OnDisable at shutdown, so the flag is already
            // set here and the pause is left alone.
            if (_isQuitting)
            {
                return;
            }

            TimeManager.Pause = false;
        }
        private void OnApplicationQuit()
        {
            _isQuitting = true;
        }
    }
}
