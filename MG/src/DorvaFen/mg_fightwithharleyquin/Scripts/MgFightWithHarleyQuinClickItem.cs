/*
 * A clickable pointer handler that exposes its Image so the stage can swap sprites.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DorvaFen.mg_fightwithharleyquin.Scripts
{
    public class MgFightWithHarleyQuinClickItem : PointerEventsHandler
    {
        [SerializeField]
        private Image _image;

        public Image GetImage => _image;
    }
}
