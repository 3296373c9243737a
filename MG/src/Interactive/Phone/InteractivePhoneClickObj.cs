/*
 * Holds the three step lists a phone puzzle object exposes to InteractivePhone: click, wrong-order
 * click and reset. It also toggles whether its Image receives raycasts. The Image is fetched
 * lazily on the first SetRaycast call, so SetRaycast needs no prior setup.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Interactive.Phone
{
    [RequireComponent(typeof(Image))]
    public class InteractivePhoneClickObj : MonoBehaviour
    {
        [SerializeField] private List<ActionStep> _onClickSteps;
        [SerializeField] private List<ActionStep> _onWrongOrderClickSteps;
        [SerializeField] private List<ActionStep> _resetSteps;

        public List<ActionStep> OnClickSteps => _onClickSteps;
        public List<ActionStep> OnWrongOrderClickSteps => _onWrongOrderClickSteps;
        public List<ActionStep> ResetSteps => _resetSteps;

        private bool _isInited;
        private Image _image;

        private void Init()
        {
            _image = GetComponent<Image>();
            _isInited = true;
        }
        
        public void SetRaycast(bool newValue)
        {
            if (!_isInited)
            {
                Init();
            }

            _image.raycastTarget = newValue;
        }
    }
}
