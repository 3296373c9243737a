/*
 * Drives one rotating hammer that makes a block of cells deadly. Each click turns the blades a
 * quarter turn, moves the dangerous block forward by two indices in cells with wrap-around, and
 * sets IsAvailable to false on that block until the next click.
 */
using System.Collections.Generic;
using DG.Tweening;
using MG.Base;
using UnityEngine;

namespace MG.MgChest
{
    public class HammerController : MonoBehaviour
    {
        [SerializeField]
        internal List<CellController> cells;
        [SerializeField]
        private GameObject bladesGO;
        [SerializeField]
        private PlayerController player;

        [SerializeField]
        private bool IsClockWise;
        private int currentIndex = 0;
        private float startBladesAngle;


        private void Awake()
        {
            // Starting blade angle, kept for ResetBlades.
            startBladesAngle = bladesGO.transform.eulerAngles.z;
        }

        public void Init()
        {
            cells.ForEach(c => c.IsAvailable = true);
            currentIndex = 0;
        }

        public void ResetBlades()
        {
            bladesGO.transform.DORotate(new Vector3(0, 0, startBladesAngle), 0.2f,
                RotateMode.Fast);
        }

        /// <summary>
        /// With 8 cells, index 2 blocks cells 2 to 4, index 4 blocks 4 to 6, index 6 blocks 6, 7
        /// and 0, and the next click wraps to 0 and blocks 0 to 2. Every cell is first made
        /// available again, and the clicked cell becomes the player's current cell.
        /// </summary>
        public void RotateHammer(CellController clickedCell)
        {
            foreach (var cell in cells)
            {
                cell.IsAvailable = true;
            }
            if (IsClockWise)
            {
                bladesGO.transform.localEulerAngles += new Vector3(0, 0,  -90);
            }
            else
            {
                bladesGO.transform.localEulerAngles += new Vector3(0, 0, 90);
            }
            
            currentIndex+=2;
            if (currentIndex >= cells.Count)
            {
                currentIndex = 0;
                cells.GetRange(currentIndex, 3).ForEach(c => c.IsAvailable = false);
            }
            else if (currentIndex + 2 >= cells.Count)
            {
                cells.GetRange(currentIndex, 2).ForEach(c => c.IsAvailable = false);
                cells[0].IsAvailable = false;
            }
            else
            {
                cells.GetRange(currentIndex, 3).ForEach(c => c.IsAvailable = false);
            }

            player.currentCell = clickedCell;

        }
    }
}
