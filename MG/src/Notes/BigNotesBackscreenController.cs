/*
 * Holds the button and pointer handler of the back screen behind big notes, plus the note object
 * currently being added to the inventory, which Unload destroys.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Notes
{

    public class BigNotesBackscreenController : MonoBehaviour
    {
        private Button _button;
        public Button Button => _button;

        private PointerEnterHandler _pointerEnterHandler;
        public PointerEnterHandler PointerEnterHandler => _pointerEnterHandler;

        private GameObject _currentAddingToInventoryNote;
        public GameObject CurrentAddingToInventoryNote { get => _currentAddingToInventoryNote; set => _currentAddingToInventoryNote = value; }

        /// <summary>
        /// Must run before Button or PointerEnterHandler are read; both stay null until then.
        /// </summary>
        public void Init()
        {
            _button = GetComponent<Button>();
            _pointerEnterHandler = GetComponent<PointerEnterHandler>();
        }

        public void Unload()
        {
            if (_currentAddingToInventoryNote != null)
            {
                Destroy(_currentAddingToInventoryNote);
            }
        }

        /// <summary>
        /// Clearing click listeners lets the next opener add its own; the null checks cover a
        /// disable before Init.
        /// </summary>
        private void OnDisable()
        {
            if (_button != null)
            {
                _button.onClick.RemoveAllListeners();
            }

            if (_pointerEnterHandler != null)
            {
                _pointerEnterHandler.CursorType = CURSORTYPE.FINGER;
            }
        }
    }
}
