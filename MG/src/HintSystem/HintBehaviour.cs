/*
 * Base for hint handlers: each subclass tests Condition to see whether it applies and runs
 * Behaviour to show its hint through callbacks stored by Init. Init must run first, because the
 * null-conditional calls in subclasses silently skip callbacks that were never set. CloseNotes is
 * shared setup that most handlers call before hinting.
 */
using System;

using UnityEngine;

namespace HintSystem
{
    [Serializable]
    public abstract class HintBehaviour
    {
        protected Action<GameObject> _showAnimation;
        protected Action<GameObject, int> _addNewHint;
        protected Action<HintAnimationController> _removeEndedHint;
        protected Action _startAnimation;
        protected Action<string> _showDialogueWindow;
        protected int _overInterface;
        protected int _underInterface;
        
        public abstract bool Condition();

        public abstract bool Behaviour();

        public void Init(Action<GameObject> showAnimtion, Action<GameObject, int> addNewHint, Action<HintAnimationController> removeEndedHint, 
                            Action startAnimation, Action<string> showDialogueWindow, int overInterface, int underInterface)
        {
            _showAnimation = showAnimtion;
            _addNewHint = addNewHint;
            _removeEndedHint = removeEndedHint;
            _startAnimation = startAnimation;
            _showDialogueWindow = showDialogueWindow;
            _overInterface = overInterface;
            _underInterface = underInterface;
        }

        protected void CloseNotes()
        {
            if (PlayerInfo.Instance.ActiveNote != null)
            {
                PlayerInfo.Instance.ActiveNote.CloseNote();
            }
            // An opened HO big note is closed only when no HO is current; with a current HO it is
            // left open.
            if(HOSystem.HOManager.CurrentHO == null && HOSystem.HOManager.CurrentOpenedNote != null)
            {
                HOSystem.HOManager.CurrentOpenedNote.BigNote.GetComponentInChildren<HOBigNoteController>().CloseNote(null, true);
            }
        }
    }
}
