/*
 * Drives a vertical reel of sprites. A Slider transform is tweened up or down one step at a time,
 * while two panels, Top and Bottom, are leapfrogged past each other so the looped _images list can
 * scroll without an end. Init must run first: it clamps the start and win indices, derives the
 * step from Bottom's Y, hooks both direction buttons to Scroll, and records the three starting Y
 * values that SetValue restores. Button presses and ScrollTo both call a Prepare method before
 * each tween and OnScrollUpEnd or OnScrollDownEnd after it. Those end methods wrap _currentIndex,
 * advance the slot state, release the LockController lock and raise OnIndexChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace MG.MgTraps
{
    public class Scroller : MonoBehaviour
    {
        [SerializeField]
        private List<Sprite> _images = new List<Sprite>();
        [SerializeField]
        private InternalSettings _internalSettings;
        [SerializeField]
        private DirectionButton _upButton;
        [SerializeField]
        private DirectionButton _downButton;
        [SerializeField]
        private int _startIndex;
        /// <summary>
        /// The index that IsInWinPosition compares the current index against; Init clamps it into
        /// range.
        /// </summary>
        [SerializeField]
        private int _winIndex;

        /// <summary>
        /// The position within the four placeholder slots that the view is on. The Prepare methods
        /// recycle a panel only when this reaches 3 going forward or 0 going back, and SetValue
        /// resets it to 0.
        /// </summary>
        private int _currentVisibleSlot;
        private int _currentIndex;
        /// <summary>
        /// Half of _offset, so two slider steps cover one panel; this matches the two placeholders
        /// that each Prepare call refills.
        /// </summary>
        private float _scrollingStep;
        /// <summary>
        /// The distance between the two panels, taken as the absolute Y of Bottom in Init. A
        /// recycled panel is placed exactly this far above or below the other one.
        /// </summary>
        private float _offset;
        /// <summary>
        /// Tracks which panel is in view. The slot counters flip it when the view crosses from one
        /// panel's pair of slots to the other, and the Prepare methods read it to pick which panel
        /// to move.
        /// </summary>
        private bool _isTopVisible = true;
        /// <summary>
        /// The starting Y of Slider, Top and Bottom, in that order; Init captures them and SetValue
        /// writes them back.
        /// </summary>
        private float[] _startCoordinates = new float[3];

        /// <summary>
        /// Raised after every completed single step, with the scroller and its new wrapped index,
        /// whether the step came from a button or from ScrollTo.
        /// </summary>
        public event Action<Scroller, int> OnIndexChanged;

        public int StartIndex
        {
            get => _startIndex;
            set => _startIndex = value;
        }
        public int WinIndex
        {
            get => _winIndex;
            set => _winIndex = value;
        }

        public void Init()
        {
            _upButton.Init();
            _downButton.Init();
            
            _startIndex = NormalizeValue(_startIndex);
            _winIndex = NormalizeValue(_winIndex);

            // This is the absolute value of Bottom's local Y: -400 gives an offset of 400 and a
            // step of 200.
            _offset = _internalSettings.Bottom.localPosition.y < 0
                ? -_internalSettings.Bottom.localPosition.y
                : _internalSettings.Bottom.localPosition.y;

            _scrollingStep = (_offset / 2f);
        
            // Both buttons share one handler, which tells them apart by reference.
            _upButton.OnMouseClick += Scroll;
            _downButton.OnMouseClick += Scroll;

            _startCoordinates[0] = _internalSettings.Slider.localPosition.y;
            _startCoordinates[1] = _internalSettings.Top.localPosition.y;
            _startCoordinates[2] = _internalSettings.Bottom.localPosition.y;
        }

        /// <summary>
        /// Puts the reel on an index without animation. All three transforms return to their
        /// recorded Y, the slot state resets to slot 0 with Top in view, and the placeholders are
        /// filled with consecutive images starting at the clamped index.
        /// </summary>
        public void SetValue(int state)
        {
            _internalSettings.Slider.localPosition = new Vector3(
                _internalSettings.Slider.localPosition.x,
                _startCoordinates[0],
                _internalSettings.Slider.localPosition.z);

            _internalSettings.Top.localPosition = new Vector3(
                _internalSettings.Top.localPosition.x,
                _startCoordinates[1],
                _internalSettings.Top.localPosition.z);

            _internalSettings.Bottom.localPosition = new Vector3(
                _internalSettings.Bottom.localPosition.x,
                _startCoordinates[2],
                _internalSettings.Bottom.localPosition.z);
            
            
            _isTopVisible = true;
            _currentVisibleSlot = 0;
            
            state = NormalizeValue(state);

            _currentIndex = state;

            for (var i = 0; i < _internalSettings.PlaceHolders.Length; i++)
            {
                // Wraps past the end of the list: with five images and state 4, four placeholders
                // receive images 4, 0, 1 and 2.
                var index = LoopValue(state + i, _images.Count);

                if (_isTopVisible)
                {
                    _internalSettings.PlaceHolders[_currentVisibleSlot + i].sprite = _images[index];
                    _internalSettings.PlaceHolders[_currentVisibleSlot + i].SetNativeSize();
                }

                else
                {
                    _internalSettings.PlaceHolders[_currentVisibleSlot + i].sprite = _images[index];
                    _internalSettings.PlaceHolders[_currentVisibleSlot + i].SetNativeSize();
                }
            }
        }

        public void SetInput(bool state)
        {
            _upButton.SetInput(state);
            _downButton.SetInput(state);
        }
    
        /// <summary>
        /// Steps backward when the absolute distance is at least half the image count (integer
        /// division), and forward otherwise. With six images, going from 1 to 5 gives 4 &gt;= 3, so
        /// it steps back through 1, 0, 5; going from 1 to 3 gives 2 &lt; 3, so it steps forward
        /// through 1, 2, 3. The coroutines stop only when _currentIndex equals state, and
        /// _currentIndex stays in 0..Count-1, so state is expected in that range.
        /// </summary>
        public void ScrollTo(int state) 
        {
            if (Math.Abs(_currentIndex - state) >= _images.Count / 2)
            {
                StartCoroutine(DecrementRoutine(state));
            }

            else
            {
                StartCoroutine(IncrementRoutine(state));
            }
        }

        /// <summary>
        /// Does one step per loop. It prepares the panel above if needed, tweens the slider down by
        /// one step over 0.3 seconds with integer snapping, and waits for the completion callback,
        /// which runs OnScrollUpEnd to decrement the index before the loop tests again.
        /// </summary>
        private IEnumerator DecrementRoutine(int state)
        {
            while (_currentIndex != state)
            {
                var isInProgress = true;

                PrepareToDecrementVisibleSlot();
            
                _internalSettings.Slider.DOLocalMoveY(_internalSettings.Slider.localPosition.y - _scrollingStep,
                    0.3f, true).OnComplete(() =>
                {
                    OnScrollUpEnd();

                    isInProgress = false;
                });
                
                // Skips the wait if the completion callback has already cleared the flag.
                if (isInProgress)
                {
                    yield return new WaitWhile(() => isInProgress);
                }
            }
        }

        /// <summary>
        /// The mirror of DecrementRoutine: it moves the slider up and finishes each step through
        /// OnScrollDownEnd, which increments the index.
        /// </summary>
        private IEnumerator IncrementRoutine(int state)
        {
            while (_currentIndex != state)
            {
                var isInProgress = true;

                PrepareToIncrementVisibleSlot();
            
                _internalSettings.Slider.DOLocalMoveY(_internalSettings.Slider.localPosition.y + _scrollingStep,
                    0.3f, true).OnComplete(() =>
                {
                    OnScrollDownEnd();

                    isInProgress = false;
                });
                
                if (isInProgress)
                {
                    yield return new WaitWhile(() => isInProgress);
                }
            }
        }

        /// <summary>
        /// Clamps into 0..Count-1 rather than wrapping: with five images, 7 becomes 4 and -2
        /// becomes 0, and an empty list gives 0.
        /// </summary>
        private int NormalizeValue(int index)
        {
            index = index >= _images.Count ? _images.Count - 1 : index;
            index = index < 0 ? 0 : index;

            return index;
        }

        /// <summary>
        /// Wraps an index into 0..maxValue-1 by repeated subtraction or addition, so with five
        /// images -1 gives 4 and 6 gives 1; maxValue must be positive.
        /// </summary>
        private int LoopValue(int index, int maxValue)
        {
            while (index >= maxValue) index -= maxValue;
            while (index < 0) index += maxValue;

            return index;
        }

        public bool IsInWinPosition()
        {
            return _currentIndex == _winIndex;
        }
    
        /// <summary>
        /// Handles both buttons and holds the LockController lock until the matching end method
        /// releases it. The up button moves the slider down and decrements the index; the down
        /// button moves it up and increments it. These tweens are not snapped.
        /// </summary>
        private void Scroll(DirectionButton pressedButton)
        {
            LockController.Instance.Lock(this);
            
            if (pressedButton == _upButton)
            {
                PrepareToDecrementVisibleSlot();
            
                _internalSettings.Slider.DOLocalMoveY(_internalSettings.Slider.localPosition.y - _scrollingStep, 0.3f)
                    .OnComplete(OnScrollUpEnd);
            }

            else
            {
                PrepareToIncrementVisibleSlot();
            
                _internalSettings.Slider.DOLocalMoveY(_internalSettings.Slider.localPosition.y + _scrollingStep, 0.3f)
                    .OnComplete(OnScrollDownEnd);
            }
        }

        /// <summary>
        /// Acts only on slot 3, before the slider moves. The panel not in view goes _offset below
        /// the visible one and its two placeholders get the next two images. With Top in view,
        /// Bottom moves and placeholders 2 and 3 get current+1 and current+2; otherwise Top moves
        /// and placeholders 0 and 1 are refilled.
        /// </summary>
        private void PrepareToIncrementVisibleSlot()
        {
            if (_currentVisibleSlot >= 3)
            {
                if (_isTopVisible)
                {
                    var position = _internalSettings.Top.localPosition;
                
                    position.y -= _offset;
                
                    _internalSettings.Bottom.localPosition = position;

                    SetNewSprite(_internalSettings.PlaceHolders[2], _images[LoopValue(_currentIndex + 1, _images.Count)]);
                    SetNewSprite(_internalSettings.PlaceHolders[3], _images[LoopValue(_currentIndex + 2, _images.Count)]);

                    return;
                }

                var position2 = _internalSettings.Bottom.localPosition;
                
                position2.y -= _offset;
                
                _internalSettings.Top.localPosition = position2;

                SetNewSprite(_internalSettings.PlaceHolders[0], _images[LoopValue(_currentIndex + 1, _images.Count)]);
                SetNewSprite(_internalSettings.PlaceHolders[1], _images[LoopValue(_currentIndex + 2, _images.Count)]);
            }
        }
    
        /// <summary>
        /// The mirror for slot 0: the hidden panel goes _offset above the visible one and gets the
        /// two previous images, with current-1 in the higher placeholder. With five images and
        /// index 0, placeholder 3 (or 1) gets image 4 and placeholder 2 (or 0) gets image 3.
        /// </summary>
        private void PrepareToDecrementVisibleSlot()
        {
            if (_currentVisibleSlot <= 0)
            {
                if (_isTopVisible)
                {
                    var position = _internalSettings.Top.localPosition;
                
                    position.y += _offset;
                
                    _internalSettings.Bottom.localPosition = position;

                    SetNewSprite(_internalSettings.PlaceHolders[3], _images[LoopValue(_currentIndex - 1, _images.Count)]);
                    SetNewSprite(_internalSettings.PlaceHolders[2], _images[LoopValue(_currentIndex - 2, _images.Count)]);
                    
                    return;
                }

                var position2 = _internalSettings.Bottom.localPosition;
                
                position2.y += _offset;
                
                _internalSettings.Top.localPosition = position2;

                SetNewSprite(_internalSettings.PlaceHolders[1], _images[LoopValue(_currentIndex - 1, _images.Count)]);
                SetNewSprite(_internalSettings.PlaceHolders[0], _images[LoopValue(_currentIndex - 2, _images.Count)]);
            }
        }

        private void SetNewSprite(Image holder, Sprite sprite)
        {
            holder.sprite = sprite;
            holder.SetNativeSize();
        }
    
        /// <summary>
        /// Wraps the index (with five images, 4 becomes 0), advances the slot, unlocks and then
        /// notifies, so handlers see the new index with input already released.
        /// </summary>
        private void OnScrollDownEnd()
        {
            _currentIndex += 1;
        
            _currentIndex = LoopValue(_currentIndex, _images.Count);

            IncrementCurrentVisibleSlot();
        
            LockController.Instance.UnLock(this);
            
            OnIndexChanged?.Invoke(this, _currentIndex);
        }

        /// <summary>
        /// The backward counterpart, which wraps 0 to Count-1.
        /// </summary>
        private void OnScrollUpEnd()
        {
            _currentIndex -= 1;
        
            _currentIndex = LoopValue(_currentIndex, _images.Count);

            DecrementCurrentVisibleSlot();
        
            LockController.Instance.UnLock(this);
            
            OnIndexChanged?.Invoke(this, _currentIndex);
        }

        /// <summary>
        /// From 0 the slot runs 0, 1, 2, 3 and then alternates 2, 3. It flips _isTopVisible on each
        /// move from 1 to 2 and from 3 to 2; 1 + 1 is 2.
        /// </summary>
        private void IncrementCurrentVisibleSlot()
        {
            if (_currentVisibleSlot >= 3)
            {
                _isTopVisible = !_isTopVisible;

                _currentVisibleSlot = 1 + 1;

                return;
            }
        
            if (_currentVisibleSlot == 1)
            {
                _isTopVisible = !_isTopVisible;

                _currentVisibleSlot = 2;

                return;
            }
            
            _currentVisibleSlot += 1;
        }
    
        /// <summary>
        /// From 3 the slot runs 3, 2, 1, 0 and then alternates 1, 0. It flips _isTopVisible on each
        /// move from 2 to 1 and from 0 to 1; both 2 - 1 literals are 1.
        /// </summary>
        private void DecrementCurrentVisibleSlot()
        {
            if (_currentVisibleSlot <= 0)
            {
                _isTopVisible = !_isTopVisible;

                _currentVisibleSlot = 2 - 1;

                return;
            }

            if (_currentVisibleSlot == 2)
            {
                _isTopVisible = !_isTopVisible;

                _currentVisibleSlot = 2 - 1;

                return;
            }

            _currentVisibleSlot -= 1;
        }
        
        /// <summary>
        /// Slider is what the tweens move, and Top and Bottom are shifted by _offset. The Prepare
        /// methods refill PlaceHolders 0 and 1 with Top and 2 and 3 with Bottom, so at least four
        /// entries are needed.
        /// </summary>
        [Serializable]
        public struct InternalSettings
        {
            public Transform Slider;
            public Transform Top;
            public Transform Bottom;

            public Image[] PlaceHolders;
        }
    }
}
