using System;
using System.Collections.Generic;
using System.Linq;
using Character;
using DialogueSystem.View.Notes;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DialogueSystem.Old
{
    /// <summary>
    /// The legacy dialogue window the node displayers draw on. A click on the click handler, an
    /// answer or a closed note asks for the next node through OnNextNodeRequested.
    /// </summary>
    public class DialogueController : MonoBehaviour
    {
        public enum TutorialType
        {
            AnswersTutorial
        }

        /// <summary>
        /// Passed to OnNextNodeRequested for "the node after the current one".
        /// </summary>
        public const int FollowingNode = -2;

        [SerializeField] private GameObject _dialogPanel;
        [SerializeField] private GameObject _characterView;
        [SerializeField] private Transform _characterRoot;
        [SerializeField] private TMP_Text _npcName;
        [SerializeField] private TMP_Text _npcText;
        [SerializeField] private Transform _answersRoot;
        [SerializeField] private Button _answerButtonPrefab;
        [SerializeField] private Button _clickHandler;
        [SerializeField] private Transform _noteRoot;
        [SerializeField] private bool _isInventoryNeeded;

        private CharacterView _character;
        private readonly List<Button> _answerButtons = new List<Button>();

        /// <summary>
        /// The node index asked for: an answer's NextNode (-1 ends) or FollowingNode.
        /// </summary>
        public event Action<int> OnNextNodeRequested;

        /// <summary>
        /// The buttons the player can press now: the answers, or the click handler.
        /// </summary>
        public IEnumerable<GameObject> ActiveButtons => _answerButtons.Select(x => x.gameObject)
            .Append(_clickHandler.gameObject).Where(x => x.activeInHierarchy);

        private void Awake()
        {
            _clickHandler.onClick.AddListener(() =>
            {
                _clickHandler.gameObject.SetActive(false);
                OnNextNodeRequested?.Invoke(FollowingNode);
            });
        }

        public void ShowDialogPanel() => _dialogPanel.SetActive(true);

        public void HideDialogPanel() => _dialogPanel.SetActive(false);

        public void TurnOnCharacterView() => _characterView.SetActive(true);

        public void TurnOnObjectOnNodeStart(GameObject obj)
        {
            if (obj != null)
            {
                obj.SetActive(true);
            }
        }

        /// <summary>
        /// Replaces the shown character and starts its first animation; with no animation the end
        /// callback runs at once.
        /// </summary>
        public void InstantiateCharacter(CharacterView prefab, List<string> animationNames, string lipsingKey,
                                         bool loopFirstAnimation, Action onFirstAnimationEnd)
        {
            if (_character != null)
            {
                Destroy(_character.gameObject);
            }

            _character = Instantiate(prefab, _characterRoot);
            if (animationNames != null && animationNames.Count > 0)
            {
                _character.PlayAnimation(animationNames[0], onFirstAnimationEnd, loopFirstAnimation);
            }
            else
            {
                onFirstAnimationEnd?.Invoke();
            }
        }

        public void SetNPCText(string text, string npcName)
        {
            _npcText.text = text;
            _npcName.text = npcName;
        }

        public void PlayVoiceOnNode(AudioClip clip)
        {
            if (clip != null)
            {
                AudioSystem.Instance.PlayVoice(clip);
            }
        }

        public void SetAnswerButtons(List<AnswerBase> answers)
        {
            ClearAnswers();
            foreach (var answer in answers)
            {
                var button = Instantiate(_answerButtonPrefab, _answersRoot);
                button.GetComponentInChildren<TMP_Text>(true).text = answer.Text;
                button.onClick.AddListener(() =>
                {
                    ClearAnswers();
                    OnNextNodeRequested?.Invoke(answer.NextNode);
                });
                button.gameObject.SetActive(true);
                _answerButtons.Add(button);
            }
        }

        public void ShowClickHandler() => _clickHandler.gameObject.SetActive(true);

        public void TurnOnInventoryIfNeed()
        {
            if (_isInventoryNeeded)
            {
                InterfaceController.Instance.ShowPanelRequest("inventoryPanel");
            }
        }

        /// <summary>
        /// Shows the note under the note root; closing it asks for the following node.
        /// </summary>
        public GameObject ShowNote(DialogueSmallUniversalNoteController notePrefab)
        {
            var note = Instantiate(notePrefab, _noteRoot);
            note.OnClose += () => OnNextNodeRequested?.Invoke(FollowingNode);
            return note.gameObject;
        }

        public void ActivateTutorial(TutorialType tutorialType)
        {
            if (tutorialType == TutorialType.AnswersTutorial)
            {
                InterfaceController.Instance.ShowTutorialRequest("DialogueOptionsTutorial");
            }
        }

        /// <summary>
        /// Closes the window at the end of a dialogue.
        /// </summary>
        public void Hide()
        {
            ClearAnswers();
            _clickHandler.gameObject.SetActive(false);
            if (_character != null)
            {
                Destroy(_character.gameObject);
                _character = null;
            }
            _characterView.SetActive(false);
            _dialogPanel.SetActive(false);
        }

        private void ClearAnswers()
        {
            foreach (var button in _answerButtons)
            {
                Destroy(button.gameObject);
            }
            _answerButtons.Clear();
        }
    }
}
