/*
 * A star marker that fades its active image fully in or out over 0.2 seconds when toggled.
 */
using DG.Tweening;
using MG.Getoutofpool;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace MG.Intosecondstory
{
    public class MgIntosecondstoryStar : PointerEventsHandler
    {
        [SerializeField] private Image _activeImage;

        public void SetActive(bool isActive)
        {
            _activeImage.DOFade(isActive ? 1 : 0, 0.2f);
        }
    }
}
