/*
 * A UI item that records its start position on Init and can switch a correct look on or off. While
 * it is marked correct, the highlight object shows, the shadow fades in over 0.2 s and
 * pointer-enter handling stops. Any of the three references may be left empty, and that part is
 * then skipped.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace MG.TracesExamination
{
    public class MgTracesExaminationStage2Item : MonoBehaviour
    {
        [SerializeField] private Image _itemShadow;
        [SerializeField] private GameObject _highlightFx;
        [SerializeField] private RectTransform _itemRect;
        [SerializeField] private RectTransform _targetRect;
        [SerializeField] private PointerEnterHandler _pointerEnterHandler;
        private Vector2 _startPosition;

        public Vector2 StartPosition => _startPosition;
        public RectTransform ItemRect => _itemRect;
        public RectTransform TargetRect => _targetRect;

        public void Init()
        {
            _startPosition = _itemRect.position;
            
        }
        
        public void SetCorrectEffect(bool isCorrect)
        {
            if (_highlightFx != null)
            {
                _highlightFx.SetActive(isCorrect);
            }

            if (_itemShadow != null)
            {
                _itemShadow.DOFade(isCorrect ? 1 : 0, 0.2f);
            }

            if (_pointerEnterHandler != null)
            {
                _pointerEnterHandler.enabled = !isCorrect;
            }
        }
    }
}
