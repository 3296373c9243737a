/*
 * Serializable list of cheat-panel tabs, each pairing an open button with its page.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Cheater
{
    public class CheaterViewTabs : MonoBehaviour
    {
        [SerializeField]
        private Tab[] _tabs;
        
        [Serializable]
        public class Tab
        {
            public Button OpenButton;
            public ACheaterTabsPageBase Page;

            private Image _openButtonImage;
            
            /// <summary>
            /// Fetches the Image from OpenButton on first access and caches it; Unity's null check
            /// refetches it if the cached component was destroyed.
            /// </summary>
            public Image OpenButtonImage
            {
                get
                {
                    if (_openButtonImage == null)
                    {
                        _openButtonImage = OpenButton.GetComponent<Image>();
                    }

                    return _openButtonImage;
                }
            }
        }
    }
}
