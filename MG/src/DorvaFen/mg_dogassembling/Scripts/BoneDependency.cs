/*
 * Serializable record, editable in the Unity inspector, that ties one puzzle piece to a bone image
 * and a zone.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace DorvaFen.mg_dogassembling.Scripts
{
    [Serializable]
    public class BoneDependency
    {
        public MgDogAssemblingPuzzlePiece PuzzlePiece;
        public Image Bone;
        public MgDogAssemblingBaseZone Zone;
    }
}
