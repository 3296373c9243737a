/*
 * Holds the serializable settings read by the draggable trackers: end and curve transforms, an
 * owning dragable, the current and default values, and a type. MgTracker is an empty, obsolete
 * MgStagedManager subclass.
 */
using System;
using DG.Tweening;
using MG.Base;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Utilities;

namespace MG.Tracker
{
    [Serializable]
    public class DragableProperties
    {
        public Transform BottomPosition;
        public Transform TopPosition;
        public Transform[] CurvePositions;
        public MgTrackerDragable Dragable;
        public float Value;
        public float DefaultValue;
        public DRAGABLETYPE Type;
    }

    [Obsolete]
    public class MgTracker : MgStagedManager
    {
    }
}
