/*
 * A slot that holds at most one piece, found among its children during Init. SetPiece places a new
 * piece as a child at the local origin and returns the previous one, or null. Value reads 0 when
 * the slot is empty.
 */
using System;
using UnityEngine;

namespace MG.MgDemining
{
    [RequireComponent(typeof(PolygonCollider2D))]
    public class Holder : MonoBehaviour
    {
        private Piece _containedPiece;
        private PolygonCollider2D _collider;

        public System.Action OnPieceChanged;

        public int Value => _containedPiece == null ? 0 : _containedPiece.Value;

        public Piece ContainedPiece
        {
            get => _containedPiece;
            set => _containedPiece = value;
        }

        public void Init()
        {
            _collider = GetComponent<PolygonCollider2D>();
            _containedPiece = GetComponentInChildren<Piece>();
            if (_containedPiece != null)
                _containedPiece.Init();
        }

        public Piece SetPiece(Piece newOne)
        {
            Piece ret = null;
            if (_containedPiece != null)
            {
                ret = _containedPiece;
                // The removed piece takes the incoming piece's former Parent, so a caller can put
                // it where the new piece came from.
                if (newOne != null)
                    ret.Parent = newOne.Parent;
            }
            _containedPiece = newOne;

            if (newOne != null)
            {
                newOne.transform.SetParent(transform);
                newOne.Parent = transform;
                newOne.transform.localPosition = Vector3.zero;

                newOne.gameObject.SetActive(true);
            }

            // Raised on every call, including when the slot is emptied with null.
            OnPieceChanged?.Invoke();
            return ret;
        }
    }
}
