/*
 * Clickable riddle piece holding the overlay that is shown when it sits in its home slot.
 */
using UnityEngine;

namespace MG.Finalriddle
{
    public class MgFinalriddleItem : PointerEventsHandler
    {
        [SerializeField] private CanvasGroup _winGroup;
        
        public CanvasGroup WinGroup => _winGroup;
    }
}
