/*
 * A drop target that is done once its matching PuzzlePiece lands on it. Setting State true hides
 * the piece, shows the cell image and raises OnComplete; setting it false brings the piece back
 * and clears the image's alpha. Skip reaches the done look with a fade and writes _state directly,
 * so it does not raise OnComplete. Init must run first, to cache the collider and to initialise
 * the piece.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using ICondition = MG.Base.ICondition;

namespace MG.Studylegends
{
    [RequireComponent(typeof(PolygonCollider2D))]
    public class PuzzleCell : MonoBehaviour, ICondition
    {
        [SerializeField] private Image _image;
        [SerializeField] private PuzzlePiece _piece;
        private PolygonCollider2D _collider;

        public event Action<ICondition> OnComplete;
        private bool _state;

        public bool State
        {
            get => _state;
            set
            {
                _state = value;

                if (_state)
                {
                    _piece.gameObject.SetActive(false);
                    _image.color = Color.white;
                    OnComplete?.Invoke(this);
                }
                else
                {
                    _piece.gameObject.SetActive(true);
                    _image.color = new Color(255, 255, 255, 0);
                }
            }
        }

        public void Init()
        {
            _collider = GetComponent<PolygonCollider2D>();
            _piece.Init();
        }

        public void SetInput(bool state)
        {
            _collider.enabled = state;
        }

        public void SetPieceInput(bool state)
        {
            _piece.SetInput(state);
        }

        public void Skip(Action onComplete = null)
        {
            _piece.SetInput(false);
            _piece.Hide();
            _image.DOFade(1, 0.3f);
            _state = true;
            onComplete?.Invoke();
        }
    }
}
