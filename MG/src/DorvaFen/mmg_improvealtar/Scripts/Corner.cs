/*
 * Holds per-corner placement data and the corners a figure can slide to from this one.
 * CorrectFigureType and StartFigureType are serialized fields, while CurrentFigureType is a
 * property, so Unity does not serialize it and the stage sets it instead.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DorvaFen.mmg_improvealtar.Scripts
{
    [Serializable]
    public class CornerInfo
    {
        public FigureType CurrentFigureType { get; set; }
        public FigureType CorrectFigureType;
        public FigureType StartFigureType;
    }
    
    public class Corner : MonoBehaviour
    {
        [SerializeField] private CornerInfo _cornerInfo;
        
        [SerializeField] private List<Corner> _endCorners;
        
        public CornerInfo CornerInfo
        {
            get => _cornerInfo;
            set => _cornerInfo = value;
        }

        public List<Corner> GetEndCorners()
        {
            return _endCorners;
        }
    }
}
