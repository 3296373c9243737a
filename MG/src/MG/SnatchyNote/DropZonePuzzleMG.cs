/*
 * Accepts one expected piece. CheckObject decides whether a dropped piece fits: the piece must be
 * the expected one and turned back to upright. CheckObject only records the result in the backing
 * field. The IsComplete setter moves the piece: it snaps the piece in or sends it back.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace MG.SnatchyNote
{
    public class DropZonePuzzleMG : DropZoneBase
    {
        [SerializeField] protected DragObjectPuzzleMG _objectToWaitingFor;

        public GameObject AdditiveOnHover;
        public GameObject CurrentObject;

        private bool isComplete;
        
        /// <summary>
        /// Setting true snaps the expected piece into this zone. Setting false sends it back to its
        /// start position.
        /// </summary>
        public virtual bool IsComplete
        {
            get { return isComplete;}
            set
            {
                if (value == true)
                {
                    // Parenting the piece to this zone with zero local position and angles centres
                    // it here and sets it upright. Turning off its raycast stops further clicks on
                    // it.
                    _objectToWaitingFor.GetComponent<UnityEngine.UI.Image>().raycastTarget = false;
                    _objectToWaitingFor.transform.SetParent(transform);
                    _objectToWaitingFor.transform.localScale = new Vector3(1f, 1f, 1f);
                    _objectToWaitingFor.transform.localPosition = Vector3.zero;
                    _objectToWaitingFor.transform.localEulerAngles = Vector3.zero;
                }
                else
                {
                    // ResetPosition puts the piece back under its layer at its start position and
                    // rotation, and makes it clickable again.
                    _objectToWaitingFor.ResetPosition();
                    enabled = true;
                }

                isComplete = value;
            }
        }
        public DragObjectPuzzleMG ObjectToWaitingFor
        {
            get { return _objectToWaitingFor; }
            private set { _objectToWaitingFor = value; }
        }

        /// <summary>
        /// Setting the backing field, not IsComplete, leaves the piece where it is. For example,
        /// one click turns the piece 90 degrees, so its angle to upright is 90, more than 1, and it
        /// is rejected. Four clicks make 360 degrees, an angle near 0, so the piece passes.
        /// </summary>
        public bool CheckObject(DragObjectPuzzleMG objectToCheck)
        {
            // If revolved, no check complete
            if (Quaternion.Angle(objectToCheck.transform.localRotation, Quaternion.identity) > 1f)
            {
                isComplete = false;
            }
            else
            {
                isComplete = (objectToCheck == _objectToWaitingFor);
            }

            return isComplete;
        }
    }
}
