/*
 * Runs a fill-in puzzle. Each text field is covered by a blur image; clicking the cover opens that
 * field's choices, and picking a choice writes its text into the field in the correct or wrong
 * color. _stateController.Variants holds, per field, the chosen child index, or -1 when nothing is
 * chosen yet. It is saved as JSON under the game object's name. The puzzle is won when every
 * field's choice equals its WinIndex: blur raycasts are turned off and _winAction is activated.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using System.Collections.Generic;
using Newtonsoft.Json;
using TMPro;

namespace Interactive.TextVariants
{
    public class InteractiveTextVariants : InteractiveManager
    {
        [SerializeField] InteractiveTextVariant[] _interactiveFields;

        [SerializeField] Color _correctAnswerColor;
        [SerializeField] Color _wrongAnswerColor;
        [SerializeField] List<ActionStep> _wrongAnswerSteps;
        
        [SerializeField] AudioClip _clickOnBlurredPartAudio;
        [SerializeField] AudioClip _clickOnTextVariantAudio;
        
        InteractiveTextVariantsState _stateController;

        /// <summary>
        /// Index of the field whose choices are open, or -1 when none is open.
        /// </summary>
        int _currentIndex = -1;

        const float TWEEN_TIME = 0.3f;


        string _interactiveName;

        public override List<GameObject> GetHintObject()
        {
            //If variants of a field are shown, hint the right variant
            if (_currentIndex != -1)
            {
                // An open but wrongly answered field hints its winning choice, found as the child
                // of VariantsParent at WinIndex.
                if (_stateController.Variants[_currentIndex] != _interactiveFields[_currentIndex].WinIndex)
                {
                    List<GameObject> hintObject = new List<GameObject>();
                    hintObject.Add(_interactiveFields[_currentIndex].VariantsParent.GetChild(_interactiveFields[_currentIndex].WinIndex).gameObject);

                    return hintObject;
                }
                else
                {
                    // If the open field is already right, its panel is closed and the method
                    // retries as if nothing were open.
                    ShowVariantsForCurrentIndex(false);
                    _currentIndex = -1;

                    return GetHintObject();
                }
            }
            else
            {
                // With nothing open, hints the blur cover of the first field that is not right
                // yet. Returns null when all fields are right.
                for (int i = 0; i < _stateController.Variants.Length; i++)
                {
                    if (_stateController.Variants[i] != _interactiveFields[i].WinIndex)
                    {
                        List<GameObject> hintObject = new List<GameObject>();
                        hintObject.Add(_interactiveFields[i].BlurImage.gameObject);

                        return hintObject;
                    }
                }
            }
            return null;
        }

        private void Start()
        {
            _stateController = new InteractiveTextVariantsState();

            _interactiveName = gameObject.name;

            // Must run before LoadInteractiveState, which uses the PointerEnterHandler references
            // it fills in.
            Init();
            if (SaverAdapter.HasKey(_interactiveName))
            {
                _stateController = JsonConvert.DeserializeObject<InteractiveTextVariantsState>(SaverAdapter.GetString(_interactiveName));
                LoadInteractiveState();
            }
            else
            {
                _stateController.Variants = new int[_interactiveFields.Length];
                
                for (int i=0; i< _stateController.Variants.Length; i++)
                {
                    // -1 marks a field as unanswered. A WinIndex is a child index, so a fresh
                    // state cannot count as won unless there are no fields.
                    _stateController.Variants[i] = -1;
                }
            }

            CheckWin();
        }

        private void Init()
        {
            for(int i=0;i<_interactiveFields.Length;i++)
            {
                _interactiveFields[i].PointerEnterHandler = _interactiveFields[i].BlurImage.GetComponent<PointerEnterHandler>();
            }
        }

        /// <summary>
        /// Answered fields lose their hover highlight: the focus object is hidden and detached from
        /// the handler.
        /// </summary>
        private void RemoveFocusObject(PointerEnterHandler pointerEnterHandler)
        {
            if(pointerEnterHandler.FocusObject != null)
            {
                pointerEnterHandler.FocusObject.SetActive(false);
                pointerEnterHandler.FocusObject = null;
            }
        }
        private void LoadInteractiveState()
        {
            for(int i=0;i< _interactiveFields.Length;i++)
            {
                if(_stateController.Variants[i]!=-1)
                {
                    RemoveFocusObject(_interactiveFields[i].PointerEnterHandler);

                    _interactiveFields[i].BlurImage.color = new Color(1, 1, 1, 0);
                    // Each choice child must have a TextMeshProUGUI on its first child; that text
                    // becomes the field's text.
                    _interactiveFields[i].TextField.text = _interactiveFields[i].VariantsParent.GetChild(_stateController.Variants[i]).GetChild(0).GetComponent<TextMeshProUGUI>().text;
                    _interactiveFields[i].TextField.color = _stateController.Variants[i] == _interactiveFields[i].WinIndex ? _correctAnswerColor : _wrongAnswerColor;
                } 
            }
        }

        private void SaveState()
        {
            SaverAdapter.SetString(_interactiveName, JsonConvert.SerializeObject(_stateController));
            SaverAdapter.Save();
        }

        //Check if current state is win
        private void CheckWin()
        {
            // Returns at the first field that does not match, so nothing changes until every field
            // is right.
            for (int i = 0; i < _stateController.Variants.Length; i++)
            {
                if (_stateController.Variants[i] != _interactiveFields[i].WinIndex)
                {

                    return;
                }
            }

            for(int i=0;i<_interactiveFields.Length;i++)
            {
                _interactiveFields[i].BlurImage.raycastTarget = false;
            }

            _winAction.SetActive(true);
        }

        public void OnBlurredTextClick(int index)
        {
            // This lock is released in the completion callback of ShowVariantsForCurrentIndex.
            LockController.Instance.Lock(this);
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_clickOnBlurredPartAudio, false);

            // Clicking the open field closes it. With nothing open, the clicked field opens. With
            // another field open, that field closes first and the clicked one then opens.
            if (_currentIndex == index)
            {
                ShowVariantsForCurrentIndex(false);
                _currentIndex = -1;
            }
            else if (_currentIndex == -1)
            {
                _currentIndex = index;
                ShowVariantsForCurrentIndex(true);
            }
            else
            {
                ShowVariantsForCurrentIndex(false);
                _currentIndex = index;
                ShowVariantsForCurrentIndex(true);
            }
        }

        private void ShowVariantsForCurrentIndex(bool toShow)
        {
            // Reads _currentIndex at call time, so callers set it before opening and reset it only
            // after closing. The callback uses these locals, not _currentIndex.
            Transform variantsParent = _interactiveFields[_currentIndex].VariantsParent;
            Image blurImage = _interactiveFields[_currentIndex].BlurImage;

            Vector3 initialVariantsPosition = variantsParent.position;
            // Showing: the panel jumps to the blur cover and moves back to its own place while
            // scaling to 1. Hiding: it moves onto the cover while scaling to 0.
            Vector3 endVariantsPosition = toShow ? variantsParent.position : blurImage.transform.position;
            variantsParent.position = toShow ? blurImage.transform.position : variantsParent.position;

            float endValue = toShow ? 1 : 0;
            variantsParent.DOMove(endVariantsPosition, TWEEN_TIME);
            variantsParent.DOScale(endValue, TWEEN_TIME).OnComplete(() => 
            {
                if (!toShow)
                {
                    // After hiding, the panel is put back at its own place, so the next show
                    // starts its move from there.
                    variantsParent.position = initialVariantsPosition;
                }

                LockController.Instance.UnLock(this);
            });
        }

        public void OnVariantClick(int variantIndex)
        {
            LockController.Instance.Lock(this);
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_clickOnTextVariantAudio, false);

            // Only valid while a panel is open; _currentIndex is -1 otherwise.
            InteractiveTextVariant currentInteractiveField = _interactiveFields[_currentIndex];
            
            TextMeshProUGUI textField = currentInteractiveField.TextField;
            Color variantColor;
            if (variantIndex == _interactiveFields[_currentIndex].WinIndex)
            {
                variantColor = _correctAnswerColor;
            }
            else
            {
                variantColor = _wrongAnswerColor;

                // Wrong-answer steps start at once, before the text changes.
                Executor.Execute(_wrongAnswerSteps);
            }

            // Only the first answer for a field fades its blur cover and removes the hover
            // highlight.
            if (_stateController.Variants[_currentIndex]==-1)
            {
                currentInteractiveField.BlurImage.DOFade(0, TWEEN_TIME);
                RemoveFocusObject(currentInteractiveField.PointerEnterHandler);
            } 

            // Picking the choice already stored skips the text change and the win check.
            if (_stateController.Variants[_currentIndex] != variantIndex)
            {
                textField.DOFade(0, 0.15f).OnComplete(()=> 
                {
                    textField.text = currentInteractiveField.VariantsParent.GetChild(variantIndex).GetChild(0).GetComponent<TextMeshProUGUI>().text;
                    // Subtracting alpha 1 starts the new text fully transparent (alpha 1 becomes
                    // 0) so that the next fade brings it in.
                    textField.color = variantColor - new Color(0, 0, 0, 1);

                    textField.DOFade(1, 0.15f).OnComplete(() => 
                    {
                        CheckWin();
                    });
                });
            }

            ShowVariantsForCurrentIndex(false);
            // State is stored and _currentIndex reset right away, before the fades finish. The
            // callbacks use the captured field and variantIndex instead.
            _stateController.Variants[_currentIndex] = variantIndex;
            SaveState();
            _currentIndex = -1;
        }
    }
}
