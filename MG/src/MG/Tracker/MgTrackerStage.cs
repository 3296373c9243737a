/*
 * Runs a tracker stage in which several draggable handles each drive one axis (X, Y or scale) of a
 * set of images; the player wins by bringing every handle's value close to a set target. Init sets
 * up the handles, subscribes to their events, and computes for each image a base position and
 * scale such that the image sits at its authored transform when every handle is at its win value.
 * The state is an array of handle values. UpdateState pushes those values to the handles and
 * images, OnDrag updates one value and the matching axis of every image, and OnDragDrop reports
 * the state and checks for a win. Skip copies the win values in, then under a lock fades out,
 * applies them and fades back in before completing.
 */
using System;
using System.Collections;
using DG.Tweening;
using MG.Base;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;


namespace MG.Tracker
{
    public class MgTrackerStage : AMgStageController<MgTrackerStage.State>
    {   
        public class State:IMgStageState
        {
            /// <summary>
            /// One value per dragable, in the same order as _dragables.
            /// </summary>
            public float[] Values;
        }
        [Serializable]
        private class ImageProperties
        {
            public Transform ImageT;
            /// <summary>
            /// Offsets per unit of value; the X and Y deltas are multiplied by 100 when applied,
            /// the scale delta is not.
            /// </summary>
            public float     XDelta;
            public float     YDelta;
            public float     ScaleDelta;
        }

        [SerializeField] private ImageProperties[] _images;
        
        [SerializeField] private DragableProperties[] _dragables;
        /// <summary>
        /// The target value for each dragable, at the same index.
        /// </summary>
        [SerializeField] private float[]              _winValues;
        /// <summary>
        /// Every value must lie strictly less than this distance from its target.
        /// </summary>
        [SerializeField] private float _winDelta = 0.15f;

        [SerializeField] private CanvasGroup _canvasGroup;

        [SerializeField] private AudioClip _startDragDotAudio;
        [SerializeField] private AudioClip _dropDotAudio;

        public override event Action<IMgStageState> OnStateUpdate;
       public override event Action                 OnStageCompleted;
       public override event Action OnStageFailed;
       
       /// <summary>
       /// The base position and x scale of each image, meaning where it sits when every value is
       /// zero.
       /// </summary>
       private Vector2[] _nullPositions;
       private float[]   _nullScales;
        public override void Init()
        {
            foreach (var i in _dragables)
            {      
                i.Dragable.Init(i);
                i.Dragable.OnStartDrag += OnStartDrag;
                i.Dragable.OnDrag += OnDrag;
                i.Dragable.OnDragDrop += OnDragDrop;
            }

            _nullPositions = new Vector2[_images.Length];
            _nullScales = new float[_images.Length];
            
            for (int i = 0; i < _images.Length; i++)
            {
                _nullPositions[i] = new Vector2(_images[i].ImageT.localPosition.x,
                                                _images[i].ImageT.localPosition.y);
                _nullScales[i] = _images[i].ImageT.localScale[0];
                
               for (int j = 0; j < _dragables.Length; j++)
               {
                    switch (_dragables[j].Type)
                    {
                        case DRAGABLETYPE.X:
                            // Subtracting delta × 100 × win value means the authored position
                            // comes back exactly at the win value; for example, an authored x of
                            // 50 with XDelta 0.5 and a win value of 0.4 gives a base of 30, and a
                            // value of 0.4 puts it back at 50.
                            _nullPositions[i][0] -= _images[i].XDelta * 100 * _winValues[j];
                            break;
                        case DRAGABLETYPE.Y:
                            _nullPositions[i][1] -= _images[i].YDelta * 100 * _winValues[j];
                            break;
                        case DRAGABLETYPE.Scale:
                            _nullScales[i] -= _images[i].ScaleDelta * _winValues[j];
                            break;
                    }
               }
            }
         
        }

        public override IMgStageState GetDefaultState()
        {
            State defState = new State
            {
                Values = new float[_dragables.Length]
            };
            // Each handle starts at the default value set in its properties.
            for(int i=0;i<_dragables.Length;i++)
                defState.Values[i] =  _dragables[i].DefaultValue;

            return defState;
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete = null)
        {
            // onComplete runs after the fade in both directions.
            _canvasGroup.DOFade(isVisible ? 1 : 0, 0.5f).OnComplete(()=>
            { 
                onComplete?.Invoke();
            });
        }

        public override bool CheckWin()
        {
            float longestDir = 0;
            for (int i = 0; i < _dragables.Length; i++)
            {
                // Finds the largest distance; for example, values 0.3 and 0.55 against targets
                // 0.35 and 0.5 give 0.05, which is a win under the default tolerance of 0.15.
                float dir = Math.Abs(_state.Values[i] - _winValues[i]);
                longestDir = dir > longestDir ? dir : longestDir;
            }

            return longestDir < _winDelta;
        }

        public override IEnumerator Skip(bool isChained)
        {
            // The clone keeps later edits to the state from changing the win values.
            _state.Values = (float[])_winValues.Clone();
            // The lock is held until the fade back in has finished.
            LockController.Instance.Lock(this);
            SetVisibleForReset(false, () =>
            {
               UpdateState(_state);
               OnStateUpdate?.Invoke(_state);
               SetVisibleForReset(true, () =>
               {
                    LockController.Instance.UnLock(this);
                    OnStageCompleted?.Invoke();
               });
            });
            yield return null;
        }

        public override void UpdateState(State state)
        {
            _state = state;
            for (int i = 0; i < _dragables.Length; i++)
            { 
                _dragables[i].Dragable.SetValue(_state.Values[i]);
            }
            foreach (var j in _images)
            {
                SetPositionsAndScale(j);
            }
        }



        private void OnStartDrag()
        {
            if (_startDragDotAudio != null)
            {
                AudioSystem.Instance.PlayEffectSound(_startDragDotAudio);
            }
        }

        private void OnDrag(MgTrackerDragable dragable)
        {
            // The dragged handle is found through its properties reference, and its index in
            // _dragables is also its index in the state.
            int propertyIndex = Array.IndexOf(_dragables, dragable.Properties);
            _state.Values[propertyIndex] = _dragables[propertyIndex].Value;
            
            foreach (var i in _images)
            {
                // Only the axis that the dragged handle drives is recomputed, for each image.
                SetImageProperty(i, (int)_dragables[propertyIndex].Type);
            }
        }

        private void OnDragDrop()
        {
            
            if (_dropDotAudio != null)
            {
                AudioSystem.Instance.PlayEffectSound(_dropDotAudio);
            }

            OnStateUpdate?.Invoke(_state);
            if (CheckWin())
            {
                OnStageCompleted?.Invoke();
                foreach (var i in _dragables)
                {
                    // After a win, the handles stop taking raycasts, so they can't be dragged any
                    // more.
                    i.Dragable.GetComponent<Image>().raycastTarget = false;
                }
            }
        }

        private void SetPositionsAndScale(ImageProperties image)
        {
            // Goes through type ids 0 to 2, each of which SetImageProperty casts to DRAGABLETYPE.
            for (int i = 0; i < 3; i++)
            {
                SetImageProperty(image, i);
            }
        }

        private void SetImageProperty(ImageProperties image, int dragableTypeId)
        {
            DRAGABLETYPE type = (DRAGABLETYPE)dragableTypeId;
            
            // The image's index selects its base values from _nullPositions and _nullScales.
            int propertyIndex = Array.IndexOf(_images, image);
            for (int i = 0; i < _dragables.Length; i++)
            {
                // Every dragable of the given type is applied in order, so when several share a
                // type, the last one sets the axis.
                if (_dragables[i].Type == type)
                {
                    switch (_dragables[i].Type)
                    {
                        case DRAGABLETYPE.X:
                            // X is the base plus delta × 100 × value, and Y keeps its current
                            // value.
                            image.ImageT.localPosition = new Vector3(_nullPositions[propertyIndex][0] + image.XDelta * 100 * _state.Values[i],
                                image.ImageT.localPosition.y);
                            break;
                        case DRAGABLETYPE.Y:
                            image.ImageT.localPosition = new Vector3(image.ImageT.localPosition.x, 
                                _nullPositions[propertyIndex][1] + image.YDelta * 100 * _state.Values[i]);
                            break;
                        case DRAGABLETYPE.Scale:
                            float scale = _nullScales[propertyIndex] + image.ScaleDelta * _state.Values[i];
                            // The same scale is set on x and y.
                            image.ImageT.localScale = new Vector3(scale,scale);
                            break;

                    }
                }
            }
        }
    }
}
