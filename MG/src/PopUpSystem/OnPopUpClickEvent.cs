/*
 * On a pointer press, spawns a localized text cloud beside this object; it rises, fades in, holds,
 * fades out and then destroys itself. The prefab needs a Canvas, CanvasGroup and RectTransform,
 * plus a child "PopUpCloudText" with a TextMeshProUGUI.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace PopUpSystem
{
    public class OnPopUpClickEvent : MonoBehaviour, IPointerDownHandler
    {
        public string PopUpName;
        public Vector2 PopUpOffsetPosition;
        public GameObject PopUpCloudPrefab;
        public AudioClip Sound;
        public float PopUpTime = 5f;

        public void OnPointerDown(PointerEventData eventData)
        {
            ShowPopUp(PopUpName, transform.position, PopUpOffsetPosition);
        }

        public void ShowPopUp(string popUpName, Vector3 objectPosition, Vector2 popUpOffsetPosition)
        {
            GameObject newCloud = Instantiate(PopUpCloudPrefab);
            // As the last sibling under the same parent it draws above its siblings, and sorting
            // one above the parent canvas keeps it above that canvas too.
            newCloud.transform.SetParent(transform.parent);
            newCloud.transform.SetAsLastSibling();
            newCloud.transform.position = objectPosition + new Vector3(popUpOffsetPosition.x, popUpOffsetPosition.y, 0f);
            Canvas parentCanvas = GetComponentInParent<Canvas>();
            if (parentCanvas != null)
            {
                Canvas cloudCanvas = newCloud.GetComponent<Canvas>();
                cloudCanvas.overrideSorting = true;
                cloudCanvas.sortingOrder = parentCanvas.sortingOrder + 1;
            }
            var text = newCloud.transform.Find("PopUpCloudText").GetComponent<TextMeshProUGUI>();
            text.text = LocalizationController.GetLocalizedString("PopUp", $"str_popup_{popUpName}");
            
            float textWidth = text.preferredWidth;
            float textHeight = text.preferredHeight;

            // Pads the text's preferred size by 100 in width and 60 in height.
            newCloud.GetComponent<RectTransform>().sizeDelta = new Vector2(textWidth + 100f, textHeight + 60f); 

            ProgramAnimationsManager.AnimateLocalPosition(newCloud.transform, newCloud.transform.localPosition, newCloud.transform.localPosition + new Vector3(0f, 50f, 0f), PopUpTime);
            // With PopUpTime 5, the cloud fades in over 0.5 s, holds 4 s and fades out over 0.5 s,
            // so the fade ends as the 5 s rise of 50 units does.
            ProgramAnimationsManager.AnimateCanvasGroupAlpha(newCloud.GetComponent<CanvasGroup>(), 0f, 1f, PopUpTime / 10f, delegate
            {
                ProgramAnimationsManager.StartTimer(PopUpTime / 10f * 8f, delegate
                {
                    // Skips the fade-out if the cloud was destroyed while waiting.
                    if ((bool)newCloud)
                    {
                        ProgramAnimationsManager.AnimateCanvasGroupAlpha(newCloud.GetComponent<CanvasGroup>(), 1f, 0f, PopUpTime / 10f, DestroyCloud);
                        void DestroyCloud()
                        {
                            Destroy(newCloud);
                        }
                    }
                });
            });
            if (Sound != null)
            {
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(Sound);
            }
        }
    }
}
