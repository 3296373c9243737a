/*
 * Keeps one swap item, set in the Inspector, and returns it to whoever asks.
 */
using UnityEngine;

namespace DorvaFen.mg_investigationboard.Scripts
{
    public class MgInvestigationBoardContainer : MonoBehaviour
    {
        [SerializeField] private MgInvestigationBoardSwapItem _swapItem;

        public MgInvestigationBoardSwapItem GetSwapItem()
        {
            return _swapItem;
        }
    }
}
