/*
 * Holds a bridge stone's index and sets its correct-slot overlay fully transparent or opaque,
 * either at once or with a 0.4 s fade that keeps a LockController lock on the stone until the fade
 * ends and then calls onComplete.
 */
using System;
using DG.Tweening;
using MG.Base;
using UnityEngine;
using UnityEngine.UI;

namespace MG.Bridgecrossing
{
    public class MgBridgecrossingStone : MonoBehaviour
    {
        private const float TWEEN_DURATION = 0.4f;

        [SerializeField] private Image _correctPositionAdd;

        private int _id;

        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public void SwitchAdd(bool newState, bool isAnimated, Action onComplete = null)
        {
            if (isAnimated == false)
            {
                // Convert.ToSingle maps true to 1 and false to 0 for the alpha.
                _correctPositionAdd.color = new Color(1, 1, 1, Convert.ToSingle(newState));
                onComplete?.Invoke();
                return;
            }

            LockController.Instance.Lock(this);
            _correctPositionAdd.DOFade(Convert.ToSingle(newState), TWEEN_DURATION).OnComplete(() =>
            {
                LockController.Instance.UnLock(this);
                onComplete?.Invoke();
            });
        }
    }
}
