/*
 * Spawns a text prefab at `_spawnPoint` showing the string for `_localizationKey` from the
 * "level_ho_tasks" table. It then moves the text up 100 units and fades it out over `ANIM_TIME`,
 * after which the object is destroyed. With `_isWithLock` set, both callbacks fire together after
 * that time; otherwise both fire at once. `SetLastState` is empty because the text leaves nothing
 * behind.
 */
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utilities;

namespace HOSystem
{
    public class AdditionalHideEffectShowTaskTextWithHide : AdditionalHideEffectBase
    {
        #region Fields

        [SerializeField]
        private bool _isWithLock;

        [SerializeField]
        private Transform _spawnPoint;
        
        [SerializeField]
        private string _localizationKey;

        /// <summary>
        /// This is static and not readonly, so one value is shared by every instance of the effect.
        /// </summary>
        private static float ANIM_TIME = 2f;

        #endregion Fields

        #region Public Methods

        public AdditionalHideEffectShowTaskTextWithHide() { }
        
        public AdditionalHideEffectShowTaskTextWithHide(bool isWithLock, Transform spanPoint, string localizationKey)
        {
            _isWithLock = isWithLock;
            _spawnPoint = spanPoint;
            _localizationKey = localizationKey;
        }

        #endregion Public Methods

        #region AdditionalHideEffectBase

        public override void ShowEffect(Action endFunction, Action fullyEndFunction)
        {
            var localizedText = LocalizationController.GetLocalizedString("level_ho_tasks", _localizationKey);
            // No parent is given, so the text is created at the scene root. The prefab root must
            // carry both `Canvas` and `TextMeshProUGUI`, or the next lines throw.
            GameObject textyGO = UnityEngine.Object.Instantiate(HOManager.Instance.FindTextPrefab, _spawnPoint.position, _spawnPoint.rotation);
            textyGO.GetComponent<Canvas>().sortingOrder = 130;
            TextMeshProUGUI text = textyGO.GetComponent<TextMeshProUGUI>();
            text.text = localizedText;

            // The move is relative: a text spawned at y = 50 ends at y = 150 after 2 s, as the
            // fade completes.
            textyGO.transform.DOLocalMove(textyGO.transform.localPosition + new Vector3(0f,100f,0), ANIM_TIME);

            text.DOFade(0f, ANIM_TIME).OnComplete(() =>
            {
                UnityEngine.Object.Destroy(textyGO);
            });

            if (_isWithLock)
            {
                // Unlike the other locking effects, `endFunction` is also held here, so the caller
                // waits the full 2 s.
                ProgramAnimationsManager.StartTimer(ANIM_TIME, () =>
                {
                    endFunction?.Invoke();
                    fullyEndFunction?.Invoke();
                });
            }
            else
            {
                endFunction?.Invoke();
                fullyEndFunction?.Invoke();
            }
        }

        public override void SetLastState() { }

        #endregion AdditionalHideEffectBase

    }
}
