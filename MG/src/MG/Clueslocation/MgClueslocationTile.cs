/*
 * Handles one tile of the slot puzzle. It holds the tile's id, its win flag, an optional win
 * overlay, and step lists for the win and skip effects. Init must run before AnimateAlpha, because
 * the fade uses the Image component found there.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace MG.Clueslocation
{
	public class MgClueslocationTile : MonoBehaviour
	{
        #region Serialize Fields
		[SerializeField]
		private bool _isWinTile = false;
		[SerializeField]
		private GameObject _winAdd;
        [SerializeField]
		private List<ActionStep> _winSteps;
        [SerializeField]
		private List<ActionStep> _skipSteps;
        #endregion

        #region Fields
        private Image _image;
        private float _tweenDuration;
        private int _id;
        #endregion

        #region Properties
		public bool IsWinTile { get => _isWinTile; }
        public int Id { get => _id; }
        #endregion

        #region Methods
		public void Init(int id, float tweenDuration)
		{
			_image = GetComponent<Image>();
			_tweenDuration = tweenDuration;
            _id = id;
		}

		public void SwitchWinAdd(bool isOn)
		{
			// Non-win tiles ignore this call, so they need no overlay assigned.
			if (_isWinTile)
			{
				_winAdd.SetActive(isOn);
			}
		}

		public void PlayWinSteps(Action onComplete = null)
		{
			Executor.Execute(_winSteps, null, onComplete);
		}

		public void PlaySkipSteps(Action onComplete = null)
		{
			Executor.Execute(_skipSteps, null, onComplete);
		}

		public void LoadWinSteps()
		{
			Executor.Load(_winSteps, null);
		}

		public void AnimateAlpha(float targetValue, Action onComplete = null)
		{
            // The overlay is hidden before every fade, whatever the target alpha is.
            SwitchWinAdd(false);
			_image.DOFade(targetValue, _tweenDuration).OnComplete(() => 
			{
				onComplete?.Invoke();
			});
		}
        #endregion
    }
}
