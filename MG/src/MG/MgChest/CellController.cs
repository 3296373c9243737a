/*
 * Wraps a clickable cell of the chest stage; on Awake it picks up its button and a highlight
 * image, and each button click raises OnClicked with this cell.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace MG.MgChest
{
    public class CellController : MonoBehaviour
    {
        [SerializeField]
        private GameObject _highlightImage;
        [SerializeField]
        private Button _cellButton;

        public GameObject HighlightImage => _highlightImage;
        public Button CellButton => _cellButton;

        /// <summary>
        /// Cleared by hammers; PlayerController kills the player on reaching a cell where this is
        /// false.
        /// </summary>
        public bool IsAvailable = false;

        public event Action<CellController> OnClicked;

        private void Awake()
        {
            var images = GetComponentsInChildren<Image>(true);
            if (images.Length > 1)
            {
                // Replaces the serialized highlight with the second Image found, when more than
                // one exists.
                _highlightImage = images[1].gameObject;
            }
            _cellButton = GetComponent<Button>();
            GetComponent<Button>().onClick.AddListener(OnClick);
        }

        private void OnClick()
        {
            OnClicked?.Invoke(this);
        }
    }

}
