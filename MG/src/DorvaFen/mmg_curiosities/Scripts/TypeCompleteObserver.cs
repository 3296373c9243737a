/*
 * Shows a highlight object when every listed slot holds the piece whose X and Y indices match its
 * own. The check runs once at Awake and again after each swap, through the static OnSwapComplete
 * event.
 */
using UnityEngine;

namespace DorvaFen.mmg_curiosities.Scripts
{
    public class TypeCompleteObserver : MonoBehaviour
    {
        [SerializeField] private Slot[] _setSlots = null;
        [SerializeField] private GameObject _highLightObject = null;
        [SerializeField] private bool _blockDisable = false;

        private void Awake()
        {
            CheckSlots();
            MmgCuriositiesStage.OnSwapComplete += CheckSlots;
        }

        private void CheckSlots()
        {
            foreach (Slot slot in _setSlots)
            {
                if (slot.XIndex != slot.HeldPiece.XIndex || slot.YIndex != slot.HeldPiece.YIndex)
                {
                    // With _blockDisable set, a mismatch leaves the object as it is, so a
                    // highlight once shown stays on.
                    if (_blockDisable)
                    {
                        return;
                    }
                    _highLightObject.SetActive(false);
                    return;
                }
            }
            _highLightObject.SetActive(true);
        }

        private void OnDestroy()
        {
            // The event is static, so this handler must be removed or later swaps would reach a
            // destroyed observer.
            MmgCuriositiesStage.OnSwapComplete -= CheckSlots;
        }
    }
}
