/*
 * Moves the chest stage's player token to clicked cells and handles its death. GoToCell tweens
 * toward the cell, and if the cell's IsAvailable is false it starts KillPlayer. KillPlayer
 * disables the child move points, shows the killed image and fades out, then raises
 * OnPlayerKilled. Init undoes all of this: it hides the image, reactivates the move points, stops
 * tweens, restores the start position and fades back in.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;

namespace MG.MgChest
{
    public class PlayerController : MonoBehaviour
    {
        public CellController currentCell;
        [SerializeField]
        private HammerController[] hammers;
        [SerializeField]
        private GameObject killedImage;

        private CanvasGroup canvasGroup;
        /// <summary>
        /// Local position cached in Awake; Init restores it only when it is not exactly zero.
        /// </summary>
        private Vector3 startPosition;

        public event Action OnPlayerKilled;

        private void Awake()
        {
            canvasGroup = GetComponent<CanvasGroup>();
            startPosition = transform.localPosition;
        }

        public void Init()
        {
            killedImage.SetActive(false);
            foreach (var allColliders in GetComponentsInChildren<MovePointController>(true))
            {
                allColliders.gameObject.SetActive(true);
            }
            transform.DOKill();
            if (startPosition != Vector3.zero)
            {
                transform.localPosition = startPosition;
            }
            canvasGroup.DOFade(1f, 0.5f);
        }

        public void Subscribe(CellController cell)
        {
            // Removing the handler first keeps a cell from calling GoToCell twice if Subscribe
            // runs more than once for it.
            cell.OnClicked -= GoToCell;
            cell.OnClicked += GoToCell;
        }

        private void GoToCell(CellController cell)
        {
            // The move starts even onto an unavailable cell, so the token visibly lands there
            // before it dies.
            transform.DOMove(cell.transform.position, 0.2f, false);
            if (!cell.IsAvailable)
            {
                StartCoroutine(KillPlayer());
            }
        }

        private IEnumerator KillPlayer()
        {
            // Deactivated move points no longer get trigger calls, so no further cells are
            // highlighted after death.
            foreach (var allColliders in GetComponentsInChildren<MovePointController>())
            {
                allColliders.gameObject.SetActive(false);
            }
            killedImage.SetActive(true);
            yield return new WaitForSeconds(0.5f);
            // OnPlayerKilled fires after the 0.5 s wait and the 0.5 s fade, one second after the
            // kill began.
            canvasGroup.DOFade(0, 0.5f).OnComplete((() => {OnPlayerKilled?.Invoke();}));
        }
    }

}
