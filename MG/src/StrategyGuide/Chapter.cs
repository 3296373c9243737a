/*
 * Holds one guide chapter's headline text, page container and ordered Page list, plus a
 * demo-availability flag that SetEnableInDemo can change at runtime.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

namespace StrategyGuide
{
    public class Chapter : MonoBehaviour
    {
        [SerializeField] private TMP_Text _headLine;
        [SerializeField] private Transform _pagesParent;
        [SerializeField] private bool _enableInDemo;
        [SerializeField] private List<Page> _pages;
        
        public TMP_Text HeadLine => _headLine;
        public Transform PagesParent => _pagesParent;
        public bool EnableInDemo => _enableInDemo;
        /// <summary>
        /// Returns the serialized list itself, so changes made by callers alter the chapter.
        /// </summary>
        public List<Page> Pages => _pages;


        public void SetEnableInDemo(bool isEnable)
        {
            _enableInDemo = isEnable;
        }
    }
}
