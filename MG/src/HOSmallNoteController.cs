/*
 * Clickable small note that opens and closes a linked big note through its HOBigNoteController. A
 * pointer-down opens this note; if HOManager reports another open note, this one opens without the
 * fader and the other is closed. The play-animation methods run either a named Animator clip with
 * an optional sound or an alpha fade of the sprites, images and TextMeshPro texts beneath. They
 * then call back through ProgramAnimationsManager's timer. Awake links each listed child note back
 * to this note as its parent.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using HOSystem;
using Sirenix.OdinInspector;
using Spine;
using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Timeline;
using UnityEngine.UI;
using Utilities;
using Animator = UnityEngine.Animator;

public class HOSmallNoteController : MonoBehaviour, IPointerDownHandler, IPointerEnterHandler, IPointerExitHandler, IDebuggable
{
        /// <summary>
        /// Object searched, together with its children, for the HOBigNoteController that OpenNote
        /// and CloseNote drive.
        /// </summary>
        [SerializeField]
        private GameObject _bigNote;
        [SerializeField]
        private bool _bigNoteContainsHOTasks;

        public GameObject BigNote { get => _bigNote; private set => _bigNote = value; }
        public bool BigNoteContainsHOTasks { get => _bigNoteContainsHOTasks; private set => _bigNoteContainsHOTasks = value; }

        public string BbtName = "";
        public float BbtDelayTime = 2f;

        /// <summary>
        /// Awake sets this note as the parent of each entry, so GetParentNote on a child returns
        /// this note only after this note's Awake has run.
        /// </summary>
        public List<HOSmallNoteController> childNotes = new List<HOSmallNoteController>();
        private HOSmallNoteController _parentNote;

        /// <summary>
        /// _hideAnimation is used by PlayOpenAnimation and _showAnimation by PlayCloseAnimation:
        /// the open path fades this small note out and the close path fades it back in.
        /// </summary>
        [SerializeField] protected bool _addCustomHideAnimation;
        [SerializeField] protected Notes.CustomAnimation _hideAnimation;

        [SerializeField] protected bool _addCustomShowAnimation;
        [SerializeField] protected Notes.CustomAnimation _showAnimation;

        private void Awake()
        {
                foreach (HOSmallNoteController childNote in childNotes)
                {
                        childNote.SetParentNote(this);
                }
        }

        /// <summary>
        /// Clicking the note that is already open does nothing.
        /// </summary>
        public void OnPointerDown(PointerEventData eventData)
        {
                if (HOManager.CurrentOpenedNote != this)
                {
                        if (HOManager.CurrentOpenedNote != null)
                        {
                                // Kept before OpenNote so the previously open note can still be
                                // closed, whatever OpenNote does to HOManager.CurrentOpenedNote.
                                HOSmallNoteController previousNote = HOManager.CurrentOpenedNote;
                                
                                // When switching straight from one note to another, the fader
                                // transition is skipped and the old note is closed with
                                // isCloseAllNotes false.
                                OpenNote(false);
                                previousNote.CloseNote(null, false);
                        }
                        else
                        {
                                OpenNote();
                        }
                }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
                CursorManager.Instance.ShowCursor(CURSORTYPE.LOUPE);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
                CursorManager.Instance.ShowCursor(CURSORTYPE.DEFAULT);
        }

        public void OpenNote(bool isWithChangeFader = true)
        {
                // The big note's root is inactive while the note is closed (closing switches it off).
                var bigNote = _bigNote.GetComponentInChildren<HOBigNoteController>(true);
                // Assigned before OpenNote so the big note already has this small note set while
                // it opens.
                bigNote.SmallNoteController = this;
                bigNote.OpenNote(isWithChangeFader);
        }

        private void CloseNote(Action functionEnd = null, bool isCloseAllNotes = false)
        {
                // Without the includeInactive argument this finds the component only on active
                // objects, so it expects the big note to be open.
                var bigNote = _bigNote.GetComponentInChildren<HOBigNoteController>();
                bigNote.CloseNote(functionEnd, isCloseAllNotes);
        }

        /// <summary>
        /// Uses the custom clip when _addCustomHideAnimation is set and a clip of that name exists
        /// in the Animator's controller. A missing name logs a warning and falls back to fading
        /// everything from alpha 1 to 0. Either way, functionEnd is called through
        /// ProgramAnimationsManager's timer once the chosen duration has passed.
        /// </summary>
        public void PlayOpenAnimation(float animTime, Action functionEnd)
        {
                // Wrapping the callback lets functionEnd be null.
                Action animationCallback = () =>
                {
                        functionEnd?.Invoke();
                };

                AnimationClip anim = null;
                if (_addCustomHideAnimation)
                {
                        anim = Array.Find(_hideAnimation.Animator.runtimeAnimatorController.animationClips, c => c.name == _hideAnimation.Clip);
                        if (anim == null)
                        {
                                Log.Warning(Log.LogType.TechDesign, $"Animation clip {_hideAnimation.Clip} not found!", this);
                        }
                }

                if (_addCustomHideAnimation && anim != null)
                {
                        // The custom path times the callback by the clip's own length in seconds
                        // and ignores animTime.
                        var animTimeInSec = anim.length;
                        // Layer -1 with normalized time 0 restarts the named state from its
                        // beginning.
                        _hideAnimation.Animator.Play(_hideAnimation.Clip, -1, 0);
                        ProgramAnimationsManager.StartTimer(animTimeInSec, animationCallback);

                        if (_hideAnimation.Sound != null)
                        {
                                AudioSystem.Instance.PlayEffectSound(_hideAnimation.Sound);
                        }
                }
                else
                {
                        // Example of the fade path: with animTime 0.5, every active
                        // SpriteRenderer, Image and TextMeshProUGUI on this object or its children
                        // fades from 1 to 0 over 0.5 s, and functionEnd runs after 0.5 s.
                        var spriteRenderers = GetComponentsInChildren<SpriteRenderer>();

                        foreach (SpriteRenderer spriteRenderer in spriteRenderers)
                        {
                                ProgramAnimationsManager.AnimateSpriteAlpha(spriteRenderer, 1, 0, animTime);
                        }

                        var images = GetComponentsInChildren<UnityEngine.UI.Image>();

                        foreach (UnityEngine.UI.Image image in images)
                        {
                                ProgramAnimationsManager.AnimateImageAlpha(image, 1, 0, animTime);
                        }

                        var texts = GetComponentsInChildren<TextMeshProUGUI>();

                        foreach (TextMeshProUGUI text in texts)
                        {
                                ProgramAnimationsManager.AnimateTextAlpha(text, 1, 0, animTime);
                        }

                        ProgramAnimationsManager.StartTimer(animTime, animationCallback);
                }
        }

        /// <summary>
        /// Repeats PlayOpenAnimation's test for the custom path, without logging, so callers can
        /// find out beforehand which path will run.
        /// </summary>
        public bool IsOpenAnimationCustom()
        {
                return _addCustomHideAnimation && Array.Find(_hideAnimation.Animator.runtimeAnimatorController.animationClips, c => c.name == _hideAnimation.Clip) != null;
        }

        /// <summary>
        /// Mirror of PlayOpenAnimation driven by _showAnimation: a custom clip sets its own
        /// duration; otherwise everything fades from alpha 0 back to 1 over defaultAnimTime.
        /// </summary>
        public void PlayCloseAnimation(float defaultAnimTime, Action functionEnd)
        {
                Action animationCallback = () =>
                {
                        functionEnd?.Invoke();
                };

                AnimationClip anim = null;
                if (_addCustomShowAnimation)
                {
                        anim = Array.Find(_showAnimation.Animator.runtimeAnimatorController.animationClips, c => c.name == _showAnimation.Clip);
                        if (anim == null)
                        {
                                Log.Warning(Log.LogType.TechDesign, $"Animation clip {_showAnimation.Clip} not found!", this);
                        }
                }

                if (_addCustomShowAnimation && anim != null)
                {
                        var animTimeInSec = anim.length;
                        _showAnimation.Animator.Play(_showAnimation.Clip, -1, 0);
                        ProgramAnimationsManager.StartTimer(animTimeInSec, animationCallback);

                        if (_showAnimation.Sound != null)
                        {
                                AudioSystem.Instance.PlayEffectSound(_showAnimation.Sound);
                        }
                }
                else
                {
                        var spriteRenderers = GetComponentsInChildren<SpriteRenderer>();

                        foreach (SpriteRenderer spriteRenderer in spriteRenderers)
                        {
                                ProgramAnimationsManager.AnimateSpriteAlpha(spriteRenderer, 0, 1, defaultAnimTime);
                        }

                        var images = GetComponentsInChildren<UnityEngine.UI.Image>();

                        foreach (UnityEngine.UI.Image image in images)
                        {
                                ProgramAnimationsManager.AnimateImageAlpha(image, 0, 1, defaultAnimTime);
                        }

                        var texts = GetComponentsInChildren<TextMeshProUGUI>();

                        foreach (TextMeshProUGUI text in texts)
                        {
                                ProgramAnimationsManager.AnimateTextAlpha(text, 0, 1, defaultAnimTime);
                        }

                        ProgramAnimationsManager.StartTimer(defaultAnimTime, animationCallback);
                }
        }

        /// <summary>
        /// Same test that PlayCloseAnimation uses to choose its custom path.
        /// </summary>
        public bool IsCloseAnimationCustom()
        {
                return _addCustomShowAnimation && Array.Find(_showAnimation.Animator.runtimeAnimatorController.animationClips, c => c.name == _showAnimation.Clip) != null;
        }
        
        public void SetParentNote(HOSmallNoteController parentNote)
        {
                _parentNote = parentNote;
        }

        public HOSmallNoteController GetParentNote()
        {
                return _parentNote;
        }
}
