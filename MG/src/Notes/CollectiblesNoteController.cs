/*
 * Small collectibles note that toggles its collectible visual effect on every show or hide and,
 * when it has a SpriteRenderer, fades that sprite instead of running the base transition.
 */
using BonusContent.SecretRoomAndCollectibles.SecretRoom;
using DG.Tweening;
using System;
using UnityEngine;

namespace Notes
{
    public class CollectiblesNoteController : SmallUniversalNoteController
    {
        private SpriteRenderer _spriteRenderer;
        private CollectiblesMechanicsBase _collectiblesMechanicsBase;

        public override void Init()
        {
            _spriteRenderer = GetComponent<SpriteRenderer>();
            _canvasGroup = GetComponent<CanvasGroup>();
            _collectiblesMechanicsBase = GetComponent<CollectiblesMechanicsBase>();
            _bigNote.Init();
            _wasInited = true;
        }

        protected override void PerformStandardTransition(bool toShow, Action onComplete)
        {
            _collectiblesMechanicsBase.SetCustomVfxActive(toShow);

            if (_spriteRenderer == null)
            {
                base.PerformStandardTransition(toShow, onComplete);
                return;
            }

            // The sprite first jumps to the start alpha, e.g. showing starts at 0 and tweens to 1,
            // and its colour is reset to white; onComplete runs when the fade finishes.
            _spriteRenderer.color = new Color(1, 1, 1, toShow == true ? 0 : 1);
            var target = toShow == true ? 1 : 0;

            _spriteRenderer.DOFade(target, TWEEN_DURATION).SetLink(this.gameObject, LinkBehaviour.KillOnDisable).OnComplete(() => onComplete?.Invoke());
        }
    }
}
