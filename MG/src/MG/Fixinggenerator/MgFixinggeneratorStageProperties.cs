/*
 * Serializable data for static connections and for draggable elements.
 * DragableProperties.Positions holds the anchors a MgFixinggeneratorDragable is clamped to while
 * dragging and snaps to on release, ordered from highest to lowest.
 */
namespace MG.Fixinggenerator
{
    using System;
    using UnityEngine;
    using UnityEngine.UI;


    [Serializable]
    public class StaticConnectionProprties
    {
        public bool isRightSide;
        public int[] LineNums = new int[2];
        public int[] Relation = new int[2];
    }
    
    
    [Serializable]
    public class DragableProperties
    {
        public bool isRightSide;
        public int                     LineNum;
        public Transform[]             Positions;
        public int[] Relation = new int[2];
        public MgFixinggeneratorDragable       Dragable;
        public int                     DefaultPosition;
        public int                     Offset;
    }
}
