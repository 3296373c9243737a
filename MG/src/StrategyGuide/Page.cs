/*
 * Data holder for one guide page: its owning chapter, body text, page-number label and image
 * container, plus a flag that excludes the page from the demo edition.
 */
using UnityEngine;
using TMPro;

namespace StrategyGuide
{ 
    public class Page : MonoBehaviour
    {
        [SerializeField] private Chapter _setChapter;
        [SerializeField] private PageImageContainer _imageContainer;
        [SerializeField] private TMP_Text _pageText;
        [SerializeField] private TMP_Text _pageNumber;
        [SerializeField] private bool _disabledInDemo;
        
        public bool DisabledInDemo => _disabledInDemo;
        /// <summary>
        /// StrategyGuideController reads this to activate the page's chapter and to check whether
        /// that chapter is available in the demo.
        /// </summary>
        public Chapter SetChapter
        {
            get { return _setChapter; }
            set { _setChapter = value; }
        }
        public PageImageContainer ImageContainer => _imageContainer;
        public TMP_Text PageNumber => _pageNumber;
        public TMP_Text PageText => _pageText;
    }
}
