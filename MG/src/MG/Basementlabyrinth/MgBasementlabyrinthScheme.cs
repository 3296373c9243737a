/*
 * Holds serializable labyrinth data that other classes read: a grid of cell flags with start and
 * finish cells, four corner transforms, and setup records for each key and each enemy. Position
 * addresses a grid cell by column and row.
 */
using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using Spine.Unity;
using UnityEngine;

namespace MG.Basementlabyrinth
{
    [Serializable]
    public class Position
    {
        public int Column;
        public int Row;
    }

    public class MgBasementlabyrinthScheme : SerializedMonoBehaviour
    {
        public bool[,] Scheme;

        public Position Start;
        public Position Finish;

        public Transform TopLeftCorner;
        public Transform BottomLeftCorner;
        public Transform TopRightCorner;
        public Transform BottomRightCorner;
        
        /// <summary>
        /// Flips the given flag when a mouse-down event lands inside rect, marks the GUI as changed
        /// and consumes the event so no other control handles that click; otherwise returns the
        /// value unchanged.
        /// </summary>
        private bool DrawColoredCell(Rect rect, bool value)
        {
            if (Event.current.type == EventType.MouseDown 
                && rect.Contains(Event.current.mousePosition))
            {
                value = !value;
                GUI.changed = true;
                Event.current.Use();
            }

            return value;
        }
    }

    [Serializable]
    public class KeyDoor
    {
        public Collider2D Key;
        public Position CellBlockedByDoor;
        public List<ActionStep> StepsOnKeyFound;
        public List<ActionStep> StepsOnReset;
    }

    [Serializable]
    public class Enemy
    {
        public List<Collider2D> EnemyColliders;
        public SkeletonGraphic SpineAnimator;
        public string ClipName;
    }
}
