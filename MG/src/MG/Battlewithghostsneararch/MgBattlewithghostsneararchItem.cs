/*
 * Groups three serializable Image references for one item: the image to click and the images for a
 * wrong addition and a correct pair.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace MG.Battlewithghostsneararch
{
    [Serializable]
    public class MgBattlewithghostsneararchItem
    {
        public Image ItemToClick;
        public Image WrongItemAdd;
        public Image CorrectPairAdd;
    }
}
