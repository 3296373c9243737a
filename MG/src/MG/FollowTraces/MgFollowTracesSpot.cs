/*
 * A clickable spot that may carry an obstacle. A spot has an obstacle exactly when it has a view
 * to show in the window. The spot records which actor and which action index clear that obstacle
 * and whether it has been cleared. It also drives an optional removal animation and an optional
 * selection highlight. Initialize must run before SetSelectionVisible is called without animation,
 * because it captures the colour that call restores.
 */
namespace MG.FollowTraces
{
    using System;
    using DG.Tweening;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    public class MgFollowTracesSpot : MonoBehaviour, IPointerClickHandler
    {
        public Action<MgFollowTracesSpot> OnClick;
        
        [SerializeField] private Transform           _spotViewForWindow;
        [SerializeField] private MgFollowTracesActor _correctActor;
        [SerializeField] private int                 _correctIndex;
        [SerializeField] private Image               _selectionImage;
        [SerializeField] private Animation           _removeObstacleAnimation;
        private                  Color               _selectionColor;

        public Transform           ViewForWindow => this._spotViewForWindow;
        public MgFollowTracesActor CorrectActor  => this._correctActor;
        public int                 CorrectIndex  => this._correctIndex;
        public bool                IsObstacleCleared { get; private set; }
        public bool                HasObstacle => this._spotViewForWindow != null;

        public void Initialize()
        {
            if (this._selectionImage != null)
            {
                this._selectionColor   = this._selectionImage.color;
                // The stored colour is made fully opaque, so showing the highlight without
                // animation restores full visibility whatever alpha the image started with.
                this._selectionColor.a = 1;
            }
        }

        public void SetObstacleState(bool isCleared, bool needAnim = true)
        {
            this.IsObstacleCleared = isCleared;
            // The cleared flag is recorded even when there is no animation to play.
            if (this._removeObstacleAnimation == null) { return; }
            
            if (needAnim)
            {
                this._removeObstacleAnimation.Play();
            }
            else
            {
                // Without animation the clip is sampled at its end for a cleared obstacle and at
                // its start otherwise, so the spot jumps straight to its final or initial pose.
                this._removeObstacleAnimation.clip.SampleAnimation(this._removeObstacleAnimation.gameObject, isCleared ? this._removeObstacleAnimation.clip.length : 0f);
            }
        }

        public void SetSelectionVisible(bool isVisible, bool needAnim)
        {
            if (this._selectionImage == null) { return; }

            if (needAnim)
            {
                this._selectionImage.DOFade(isVisible ? 1f : 0f, 0.5f);
            }
            else
            {
                this._selectionImage.color = isVisible ? this._selectionColor : new Color(this._selectionColor.r, this._selectionColor.g, this._selectionColor.b, 0f);
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            this.OnClick(this);
        }
    }
}
