using UnityEngine;
using UnityEngine.UI;

namespace MainMenu.MoreGames
{
    public class MoreGamesObjectController : MonoBehaviour
    {
        [SerializeField]
        private string _seEditionURLWindows;
        [SerializeField]
        private string _seEditionURLMac;
        [SerializeField]
        private string _ceEditionURLWindows;
        [SerializeField]
        private string _ceEditionURLMac;

        private Button _playButton;


        void Awake()
        {
            _playButton = GetComponentInChildren<Button>();
            if (_playButton != null)
            {
                _playButton.onClick.AddListener(OnPlayButtonClick);
            }
        }

        public void OnPlayButtonClick()
        {
            if (string.IsNullOrEmpty(_seEditionURLMac) || string.IsNullOrEmpty(_seEditionURLWindows) ||
                string.IsNullOrEmpty(_ceEditionURLMac) || string.IsNullOrEmpty(_ceEditionURLWindows))
            {
                Debug.LogWarning("MoreGamesObjectController: " + name + "doesn't have all necessary links!");
                return;
            }

#if UNITY_ANDROID
#else
            if (EditionManager.Instance.CurrentEdition == EditionType.StradlerEdition ||
                EditionManager.Instance.CurrentEdition == EditionType.SurveyEdition ||
                EditionManager.Instance.CurrentEdition == EditionType.StandardDemoEdition)
            {
                Application.OpenURL(_seEditionURLWindows);
            }
            else
            {
                Application.OpenURL(_ceEditionURLWindows);
            }
#endif
        }
    }
}
