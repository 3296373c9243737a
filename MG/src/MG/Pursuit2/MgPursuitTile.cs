/*
 * Tiles store their board column, row and type, and hide behind a dark overlay when not visible;
 * Position is the plain column and row pair that the chase code compares.
 */
using System;
using UnityEngine;
using DG.Tweening;

namespace MG.Pursuit2
{
    public class MgPursuitTile : MonoBehaviour
    {
        [field: SerializeField] public int X { get; set; }
        [field: SerializeField] public int Y { get; set; }
        [field: SerializeField] public int Type { get; set; }

        [SerializeField] protected CanvasGroup _darkTile;

        public bool IsVisible { get; private set; }

        public virtual void SetVisible(bool visible, float time)
        {
            IsVisible = visible;
            // A timed change holds LockController for this tile until the overlay fade ends; time
            // 0 sets the overlay alpha instantly and takes no lock.
            if (time != 0)
            {
                LockController.Instance.Lock(this);
                _darkTile.DOFade(visible ? 0 : 1, time).OnComplete(() =>
                {
                    LockController.Instance.UnLock(this);
                });
            }
            else
            {
                _darkTile.alpha = visible ? 0 : 1;
            }
        }
    }

    [Serializable]
    public struct Position
    {
        public int X, Y;

        public Position(int x, int y)
        {
            X = x;
            Y = y;
        }
    }
}
