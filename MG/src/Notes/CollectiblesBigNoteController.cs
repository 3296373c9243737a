/*
 * Big note for the collectibles screen that fades the bonus room's collectibles back screen
 * alongside the base open or close transition and records itself as the open note while open.
 */
using BonusContent.SecretRoomAndCollectibles.SecretRoom;
using BonusRoom;
using DG.Tweening;
using System;
using UnityEngine;

namespace Notes
{
    public class CollectiblesBigNoteController : BigUniversalNoteController
    {
        private CanvasGroup _backscreenCanvasGroup;

        public override void Init()
        {
            // Repeat calls return here, so the back screen, its canvas group and the initial
            // parent are captured once.
            if(_wasInited == true)
            {
                return;
            }

            _noteType = NoteType.OnLocation;
            _interfaceBackScreen = BonusRoomInterfaceController.Instance.CollectiblesNotesBackScreen;
            _backscreenCanvasGroup = _interfaceBackScreen.GetComponent<CanvasGroup>();
            _initialParent = transform.parent;
            _wasInited = true;
        }

        public override void ChangeBigNoteState(bool toOpen, Action onComplete = null)
        {
            // The back screen fade uses the same duration as the base transition and is killed if
            // this object is disabled.
            _backscreenCanvasGroup.DOFade(toOpen == true ? 1 : 0, TWEEN_DURATION).SetLink(this.gameObject, LinkBehaviour.KillOnDisable);

            // The completion callback is passed on to the base transition.
            base.ChangeBigNoteState(toOpen, onComplete);

            BonusRoomController.openNote = toOpen ? this : null;

        }
    }
}
