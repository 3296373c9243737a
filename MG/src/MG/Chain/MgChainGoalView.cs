/*
 * Shows how many merges one dice goal still needs: the counter shows the given number, the icon
 * takes the goal's color, and an optional object is switched on exactly when the number is zero.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MG.Chain
{
    public class MgChainGoalView : MonoBehaviour
    {
        [SerializeField] public TMP_Text _txtCounter;
        [SerializeField] public Image _imgIcon;
        [SerializeField] private GameObject _objEnableOnComplete;

        public void Init(int count, Color color)
        {
            UpdateValue(count);

            if (_imgIcon != null)
            {
                _imgIcon.color = color;
            }
        }

        public void UpdateValue(int count)
        {
            _txtCounter.text = count.ToString();

            if (_objEnableOnComplete != null)
            {
                _objEnableOnComplete.SetActive(count == 0);
            }
        }
    }
}
