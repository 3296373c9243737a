/*
 * A popup that shows a spot's view beside a row of action buttons and reports when the correct
 * action is picked. Initialize wires the buttons once. Open borrows the spot view by moving it
 * under the popup and fills in the button icons. Close fades the popup out, returns the view to
 * its former parent and clears the icons. A correct pick plays the view's animation and then
 * raises OnCorrectClick and closes; a wrong pick runs the configured step list.
 */
namespace MG.FollowTraces
{
    using System;
    using System.Collections.Generic;
    using DG.Tweening;
    using UnityEngine;
    using UnityEngine.UI;

    public class MgFollowTracesSpotWindow : MonoBehaviour
    {
        public Action OnCorrectClick;
        
        [SerializeField] private CanvasGroup             _canvasGroup;
        [SerializeField] private Button                  _closeBtn;
        [SerializeField] private ActionData[]            _actions;
        [SerializeField] private Transform               _spotViewRoot;
        [SerializeField] private List<ActionStep>        _incorrectClickSteps;

        private int              _correctIndex;
        private Transform        _originalSpotOwner;
        private Transform        _spotView;
        private Animation        _spotAnimation;

        public void Initialize()
        {
            this._closeBtn.onClick.AddListener(this.Close);
            
            for (int i = 0; i < this._actions.Length; i++)
            {
                var actionData = this._actions[i];
                // Copying the loop variable gives each listener its own index; a for-loop variable
                // is shared by every lambda that captures it.
                var tempIndex = i;
                actionData.Button.onClick.AddListener(() => this.OnActionClick(tempIndex));
            }
        }

        private void OnActionClick(int actionIndex)
        {
            LockController.Instance.Lock(this);
            
            // Button indices start at zero, so a correct index of -1 makes every pick wrong.
            if (actionIndex == this._correctIndex)
            {
                if (this._spotAnimation != null && this._spotAnimation.clip != null)
                {
                    this._spotAnimation.Play();
                    // The lock taken on the click stays in place until OnAnimationPlayed runs,
                    // once the clip's length has passed.
                    this.Invoke(nameof(OnAnimationPlayed), this._spotAnimation.clip.length);
                }
                else
                {
                    OnAnimationPlayed();
                }

                return;
            }

            // After a wrong pick the lock is released only when the configured steps have
            // finished.
            Executor.Execute(this._incorrectClickSteps, null, () => { LockController.Instance.UnLock(this); });
        }

        private void OnAnimationPlayed()
        {
            LockController.Instance.UnLock(this);
            this.OnCorrectClick();
            this.Close();
        }
        
        public void Open(Sprite[] sprites, Transform spotView, int correctIndex)
        {
            this._correctIndex       = correctIndex;
            // The former parent is remembered so Close can put the view back.
            this._originalSpotOwner  = spotView.parent;
            this._spotView           = spotView;
            this._spotAnimation      = this._spotView.GetComponent<Animation>();
            this._spotView.SetParent(this._spotViewRoot);
            this._spotView.gameObject.SetActive(true);
            if (this._spotAnimation != null && this._spotAnimation.clip != null)
            {
                // Sampling at time zero resets the view to its first frame, so a clip played
                // before does not leave the view in its end pose.
                this._spotAnimation.clip.SampleAnimation(this._spotView.gameObject, 0f);
            }
            
            for (var i = 0; i < this._actions.Length; i++)
            {
                // sprites needs at least as many entries as there are action buttons.
                this._actions[i].Icon.sprite = sprites[i];
            }

            this.gameObject.SetActive(true);
            this._canvasGroup.DOFade(1f, 0.5f);
        }

        private void Close()
        {
            LockController.Instance.Lock(this);
            this._canvasGroup.DOFade(0f, 0.5f).OnComplete(() =>
            {
                LockController.Instance.UnLock(this);
                this.gameObject.SetActive(false);
                this._spotView.SetParent(this._originalSpotOwner);
                this._spotView.gameObject.SetActive(false);
                foreach (var actionData in this._actions)
                {
                    actionData.Icon.sprite = null;
                }
            });
        }

        [Serializable]
        private struct ActionData
        {
            public Button Button;
            public Image  Icon;
        }
    }
}
