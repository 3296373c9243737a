/*
 * One row of the contacts list. Initialize fills it from a contact and leaves it unclickable. Only
 * a row given SetButtonCallback becomes clickable, and that row also shows its selection and
 * add-photo markers.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectsFeatures.IHH
{
    internal sealed class IHHPhoneContactsItem : MonoBehaviour
    {
        [SerializeField] private Graphic   _selfGraphic;
        [SerializeField] private Image     _photoIcon;
        [SerializeField] private TMP_Text  _nameText;
        [SerializeField] private Button    _selfButton;
        [SerializeField] private GameObject _selection;
        [SerializeField] private GameObject _addPhoto;

        public string ID { get; private set; }

        public void Initialize(IHHPhoneContactsContainer.Contact contact)
        {
            ID = contact.ID;
            _nameText.text = contact.GetLocalizedName();
            _photoIcon.sprite = contact.Icon;
            // Rows start out ignoring raycasts; SetButtonCallback turns raycasts back on for the
            // one row the player should tap.
            _selfGraphic.raycastTarget = false;
        }

        public void SetButtonCallback(Action onClick)
        {
            _selfButton.onClick.AddListener(onClick.Invoke);
            _selection.SetActive(true);
            _selfGraphic.raycastTarget = true;
            _addPhoto.SetActive(true);
        }
    }
}
