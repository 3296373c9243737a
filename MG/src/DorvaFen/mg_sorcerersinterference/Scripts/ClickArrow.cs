/*
 * Pairs an arrow's plain and highlight images with its ArrowType so SetArrowHighlightState can
 * look them up.
 */
using System;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

namespace DorvaFen.mg_sorcerersinterference.Scripts
{
    [Serializable]
    public class ClickArrow
    {
       public Image Arrow;
       public Image ArrowHighlight;
       public ArrowType ArrowType;
    }
}
