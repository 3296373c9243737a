/*
 * Pooled list entry that shows a comic's localized name and, when its play button is clicked,
 * reports the comic ID to the handler passed to Initialize. The handler is cleared before the item
 * returns to the pool.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace WI.Comics
{
    public class ComicsReplayWindowItem : Shop.AItemsListWindowItemView
    {
        [SerializeField] private TMP_Text _txtName;
        [SerializeField] private Button _playBtn;

        public event Action<string> OnClick;

        private string _id;


        private void Awake()
        {
            // The listener reads _id and OnClick at click time, so a later Initialize rebinds the
            // item without adding another listener.
            _playBtn.onClick.AddListener(() => OnClick?.Invoke(_id));
        }


        public void Initialize(string Id, Action<string> onClick)
        {
            _id = Id;
            _txtName.text = LocalizationController.GetLocalizedString("Comics", _id);
            // Plain assignment replaces any earlier subscribers instead of adding to them.
            OnClick = onClick;
        }

        public override void OnPrePooled()
		{
			base.OnPrePooled();
			OnClick = null;
		}
    }
}
