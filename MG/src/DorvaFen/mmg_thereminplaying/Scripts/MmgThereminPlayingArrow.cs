/*
 * A pointer-clickable arrow that carries a serialized ArrowType. Each click first plays its click
 * clip through the AudioSystem static instance and then passes this arrow to any OnMouseClick
 * subscriber. SetWrongArrowState switches the _wrongArrow object on or off.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace DorvaFen.mmg_thereminplaying.Scripts
{
    public class MmgThereminPlayingArrow: PointerEventsHandler
    {
        [SerializeField]
        private ArrowType _arrowType;
        public ArrowType GetArrowType => _arrowType;
        [SerializeField]
        private AudioClip _clickAudioClip;
        [SerializeField]
        private GameObject _wrongArrow;
        public Action<MmgThereminPlayingArrow> OnMouseClick;
        public void SetWrongArrowState(bool state)
        {
            _wrongArrow.SetActive(state);
        }

        public override void OnPointerClick(PointerEventData eventData)
        {
            StaticInstance<AudioSystem>.Instance.PlayVoice(_clickAudioClip, true);
            OnMouseClick?.Invoke(this);
        }
    }
}
