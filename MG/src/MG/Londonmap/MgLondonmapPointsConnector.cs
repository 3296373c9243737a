/*
 * Keeps track of the single map point whose choices are open. Every call first hides the choices
 * that are open. A different point then opens its choices, while the same point or null leaves
 * none open, so clicking a point twice toggles it. HideShownChoices reports whether anything was
 * closed.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace MG.Londonmap
{
    public class MgLondonmapPointsConnector : MonoBehaviour
    {
        private MgLondonmapPoint _choicesShownPoint;

        public void SetCurrentChoicesPoint(MgLondonmapPoint point)
        {
            if (_choicesShownPoint != null)
            {
                _choicesShownPoint.HideChoices();
            }

            if (point == null)
            {
                _choicesShownPoint = null;
                return;
            }

            if (_choicesShownPoint != point)
            {
                point.ShowChoices();
                _choicesShownPoint = point;
            }
            else
            {
                _choicesShownPoint = null;
            }
        }

        public bool HideShownChoices()
        {
            if (_choicesShownPoint != null)
            {
                SetCurrentChoicesPoint(null);
                return true;
            }

            return false;
        }
    }
}
