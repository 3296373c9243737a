/*
 * Shows a short missclick animation at the cursor during a hidden-object search, reusing a fixed
 * pool of effect objects. Init creates the pool, and it must run before OnHOMissClick, which reads
 * the pool without a null check. Each accepted click takes the next slot in a ring, replays that
 * slot's animation from the start and restarts its half-second timer to hide the object. A click
 * may also store a per-search flag through SaverAdapter.
 */
using System.Collections;
using UnityEngine;

namespace HOSystem
{
    public class HOMissClickManager
    {
        const int _missclickEffectsPoolSize = 3;
        /// <summary>
        /// Filled by Init; its three slots are shared by every search, since the array and pointer
        /// are static.
        /// </summary>
        static MissclickEffect[] _missclickEffectsPool;
        static int _currentMissclickEffectsPointer;
        const float _disableTime = 0.5f;

        public static void Init()
        {
            _missclickEffectsPool = new MissclickEffect[_missclickEffectsPoolSize];
            for (int i = 0; i < _missclickEffectsPoolSize; i++)
            {
                // Needs HOManager.Instance and its MissclickPrefab to exist already; the copies
                // are parented under the manager and start inactive.
                var effectGO = Object.Instantiate(HOManager.Instance.MissclickPrefab);
                effectGO.transform.SetParent(HOManager.Instance.transform);

                var info = new MissclickEffect();

                info.animator = effectGO.GetComponent<Animator>();

                _missclickEffectsPool[i] = info;

                effectGO.gameObject.SetActive(false);
            }
            _currentMissclickEffectsPointer = 0;
        }            
        
        /// <summary>
        /// Only a plain HOController or an HO-type UniversalHOController shows the effect; nothing
        /// happens when no search is open.
        /// </summary>
        public static void OnHOMissClick()
        {
            if (HOManager.CurrentHO != null)
            {
                if(HOManager.CurrentHO is HOController || (HOManager.CurrentHO is UniversalHOController && (HOManager.CurrentHO as UniversalHOController).GetHOType == UniversalHOController.HOType.HO))
                {
                    string missclickKey = HOManager.CurrentHO.HOName + "_missclicked";
                    // Outside the casual edition, and while the BbtController panel is hidden,
                    // this stores a flag under "<HOName>_missclicked" the first time. The effect
                    // below plays either way.
                    if (EditionManager.Instance.CurrentEdition != EditionType.CASUAL && 
                        !InterfaceController.Instance.BbtController.IsShown && 
                        !SaverAdapter.GetBool(missclickKey))
                        SaverAdapter.SetBool(missclickKey, true);

                    var info = _missclickEffectsPool[_currentMissclickEffectsPointer];
                    var animator = info.animator;
                    // The object is activated before Play, because an Animator on an inactive
                    // object does not run.
                    animator.gameObject.SetActive(true);

                    Vector3 cursorWorldPosition = Utilities.Helpers.GetMouseWorldPositionZeroZ();
                    animator.transform.position = new Vector3(cursorWorldPosition.x, cursorWorldPosition.y, 0); //z = 0 на всякий случай

                    animator.Play("missclick_anim", 0, 0);

                    //перезапуск корутины отключения
                    if (info.disableByTimeCoroutine != null) HOManager.Instance.StopCoroutine(_missclickEffectsPool[_currentMissclickEffectsPointer].disableByTimeCoroutine);
                    // The handle is stored in the slot so that a later reuse can stop this timer
                    // first. Otherwise an old timer could hide a freshly replayed effect early.
                    info.disableByTimeCoroutine = HOManager.Instance.StartCoroutine(DisableByTimeCoroutine(animator.gameObject, _disableTime));

                    // Advances the ring: with three slots the pointer goes 0, 1, 2, 0. A fourth
                    // quick click reuses the first object and restarts its animation and timer.
                    _currentMissclickEffectsPointer = (_currentMissclickEffectsPointer + 1) % _missclickEffectsPoolSize;
                }
            }
        }

        /// <summary>
        /// Pairs a pooled effect's Animator with the coroutine currently counting down to hide it.
        /// </summary>
        private class MissclickEffect
        {
            public Animator animator;
            public Coroutine disableByTimeCoroutine;
        }

        /// <summary>
        /// Subtracts scaled frame time each frame, so the countdown pauses while Time.timeScale is
        /// zero. The object is skipped if it was destroyed meanwhile.
        /// </summary>
        private static IEnumerator DisableByTimeCoroutine(GameObject go, float time)
        {
            while (time > 0f)
            {
                time -= Time.deltaTime;
                yield return null;
            }
            if(go != null)
            {
                go.SetActive(false);
            }
        }
    }
}
