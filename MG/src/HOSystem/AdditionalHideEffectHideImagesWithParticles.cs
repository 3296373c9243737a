/*
 * Hides a set of images and texts by fading their alpha to zero over `HIDE_TIME`, then disabling
 * them. For every image it spawns `HOManager`'s particle prefab, shaped by that image's sprite.
 * Callback timing matches the other locking effects: `endFunction` runs immediately or after
 * `HIDE_TIME` depending on `_isWithLock`. `fullyEndFunction` runs after `HIDE_TIME`, and under a
 * `UniversalHOController` the current stage's `LockingGoToNextStageProcesses` is held raised until
 * then. `SetLastState` writes the faded-out result directly, with no particles.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utilities;

namespace HOSystem
{
    public class AdditionalHideEffectHideImagesWithParticles : AdditionalHideEffectBase
    {
        #region Fields

        [SerializeField]
        private bool _isWithLock;

        [SerializeField]
        private Image[] _images;

        [SerializeField]
        private TextMeshProUGUI[] _texts;

        /// <summary>
        /// The fade and both timers share this 0.3 s, so the callbacks line up with the end of the
        /// fade.
        /// </summary>
        private const float HIDE_TIME = 0.3f;

        #endregion Fields

        #region Public Methods

        public AdditionalHideEffectHideImagesWithParticles() { }

        public AdditionalHideEffectHideImagesWithParticles(bool isWithLock, Image[] images, TextMeshProUGUI[] texts)
        {
            _isWithLock = isWithLock;
            _images = images;
            _texts = texts;
        }

        #endregion Public Methods

        #region AdditionalHideEffectBase

        public override void ShowEffect(Action endFunction, Action fullyEndFunction)
        {
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(CommonSounds.hide_sfx);

            foreach (var image in _images)
            {
                // Raycasts are turned off before the fade begins, so the item stops taking clicks
                // during its 0.3 s fade-out.
                image.raycastTarget = false;

                // The fade starts from the current alpha. An image already at 0.5 fades from 0.5,
                // not from 1.
                ProgramAnimationsManager.AnimateImageAlpha(image, image.color.a, 0f, HIDE_TIME, () =>
                {
                    image.enabled = false;
                });
                
                // The particle object is placed under the image's parent, with the image's
                // position and rotation.
                var particleShape = UnityEngine.Object.Instantiate(HOManager.Instance.FindParticlePrefab, image.transform.position, image.transform.rotation, image.transform.parent).GetComponent<ParticleSystem>().shape;
                // `ShapeModule` is a struct that forwards to the particle system, so assigning
                // through this local copy still changes the spawned system.
                particleShape.sprite = image.sprite;
            }

            foreach (var text in _texts)
            {
                text.raycastTarget = false;

                ProgramAnimationsManager.AnimateTextAlpha(text, text.color.a, 0f, HIDE_TIME, () =>
                {
                    text.enabled = false;
                });
            }

            if (_isWithLock)
            {
                ProgramAnimationsManager.StartTimer(HIDE_TIME, endFunction);
            }
            else
            {
                endFunction?.Invoke();
            }

            if (HOManager.CurrentHO is UniversalHOController universalHOController) 
            {
                AUniversalHOStageBase stage = universalHOController.GetCurrentStage();
                // This is raised now and lowered in the timer below. The stage keeps the higher
                // count for the 0.3 s hide.
                stage.LockingGoToNextStageProcesses++;
                ProgramAnimationsManager.StartTimer(HIDE_TIME, () =>
                {
                    // If the stage is null, neither the decrement nor `fullyEndFunction` runs.
                    if (stage != null)
                    {
                        stage.LockingGoToNextStageProcesses--;
                        fullyEndFunction?.Invoke();
                    }
                });
            }
            else
            {
                ProgramAnimationsManager.StartTimer(HIDE_TIME, fullyEndFunction);
            }
        }

        public override void SetLastState()
        {
            foreach (var image in _images)
            {
                image.SetColor(RGBA.Alpha, 0f);
                image.raycastTarget = false;
                image.enabled = false;
            }

            foreach (var text in _texts)
            {
                // `Color` is a value type, so it is copied, changed and written back to take
                // effect.
                Color newTextColor = text.color;
                newTextColor.a = 0f;
                text.color = newTextColor;
                
                text.raycastTarget = false;
                text.enabled = false;
            }
        }

        #endregion AdditionalHideEffectBase
    }
}
