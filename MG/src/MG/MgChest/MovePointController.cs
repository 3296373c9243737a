/*
 * Marks the cells a trigger overlaps: a collider tagged "mmg" has its cell's highlight shown and
 * button enabled on enter, and both turned off on exit, so only overlapped cells can be clicked.
 */
using UnityEngine;

namespace MG.MgChest
{
    public class MovePointController : MonoBehaviour
    {
        private void OnTriggerEnter2D(Collider2D col)
        {
            if (col.CompareTag("mmg"))
            {
                var cell = col.gameObject.GetComponent<CellController>();
                cell.HighlightImage.SetActive(true);
                cell.CellButton.interactable = true;
            }
        }

        private void OnTriggerExit2D(Collider2D col)
        {
            if (col.CompareTag("mmg"))
            {
                var cell = col.gameObject.GetComponent<CellController>();
                cell.HighlightImage.SetActive(false);
                cell.CellButton.interactable = false;
            }
        }
    }

}
