/*
 * Holds the serialized data for one round of the click quiz: the task sprite, decoy sprites for
 * the other click items, the index of the correct item, and the step lists to run after a correct
 * or wrong click.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DorvaFen.mg_fightwithharleyquin.Scripts
{
    [Serializable]
    public class ClickGroup
    {
        [SerializeField]
        private Sprite _task;
        /// <summary>
        /// The stage reads these in click-item order and skips the correct item, so one entry is
        /// needed for each other item.
        /// </summary>
        [SerializeField]
        private Sprite[] _wrongItems;
        [SerializeField]
        [Tooltip("0-left; 1-right")]
        private int _correctItemId;
        [SerializeField]
        private List<ActionStep> _correctSteps;
        [SerializeField]
        private List<ActionStep> _wrongSteps;
        
        public Sprite GetTaskSprite => _task;
        public Sprite[] GetWrongItemSprites => _wrongItems;
        public int GetCorrectItemId => _correctItemId;
        public List<ActionStep> GetCorrectSteps => _correctSteps;
        public List<ActionStep> GetWrongSteps => _wrongSteps;
    }
}
