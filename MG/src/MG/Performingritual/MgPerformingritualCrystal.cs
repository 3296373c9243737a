/*
 * Tracks which lines are still attached to a crystal and lets them be removed and later restored.
 * Removing every line of a type fades its image out, or clears it at once while loading. It then
 * moves the line from the live list to a deleted list and asks the line to detach from every
 * crystal it lists, so one call can empty several crystals. DoesNeedReset reports an empty
 * crystal, and ResetCrystal puts the deleted lines back.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace MG.Performingritual
{
    public class MgPerformingritualCrystal : MonoBehaviour
    {
        [SerializeField]
        private List<MgPerformingritualLine> _lines;

        private const float LINE_DURATION = 0.2f;
        private List<MgPerformingritualLine> _deletedLines = new List<MgPerformingritualLine>();

        public List<MgPerformingritualLine> Lines { get { return _lines; } set { _lines = value; } }

        public void DeleteLine(MgPerformingritualLine line)
        {
            if (_lines.Contains(line))
            {
                _deletedLines.Add(line);
                _lines.Remove(line);
            }
        }

        public void DeleteAllLinesOfType(int type, bool isLoading = false)
        {
            // Walks backwards because DeleteLine, called directly or through DeleteCrystals, can
            // remove entries from _lines during the loop.
            for(int i = _lines.Count-1; i > -1; i--)
            {
                if (_lines[i].Type == type)
                {
                    var line = _lines[i];
                    if (!isLoading)
                    {
                        // The line stays in _lines until the 0.2 s fade ends, unless
                        // DeleteCrystals below removes it first because this crystal is in the
                        // line's own list; the later DeleteLine then finds nothing to do.
                        line.GetComponent<Image>().DOFade(0f, LINE_DURATION).OnComplete(() => { DeleteLine(line); });
                    }
                    else
                    {
                        line.GetComponent<Image>().color = new Color(1, 1, 1, 0);
                        DeleteLine(line);
                    }
                    line.DeleteCrystals();
                }
            }
        }

        public bool DoesNeedReset() {
            return _lines.Count == 0;
        }

        public void ResetCrystal()
        {
            foreach (var line in _deletedLines)
            {
                _lines.Add(line);
            }
            _deletedLines = new List<MgPerformingritualLine>();
        }
    }
}
