/*
 * Serializable pair of images for a click object's normal and wrong look.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace InteractivesLibrary.InteractiveGaze.Scripts
{
    [Serializable]
    public class InteractiveGazeClickObjectVariant
    {
        public Image NormalColor;
        public Image WrongColor;
    }
}
