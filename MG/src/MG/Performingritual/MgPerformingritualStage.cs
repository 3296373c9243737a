/*
 * Runs a path puzzle in which an energy marker travels between crystals along a line the two
 * crystals share, and each line used is removed. The state lists crystal indices in visit order,
 * and UpdateState replays that path from the start crystal. The stage is won when the current
 * crystal is the end crystal and failed when the current crystal reports DoesNeedReset. A reset
 * fades the energy out and resets all crystals and lines. Showing the stage again refills every
 * line and runs the reset steps once the last line's fill completes.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using MG.Base;

namespace MG.Performingritual
{
	public class MgPerformingritualStage : AMgStageController<MgPerformingritualStage.State>
	{
		private const float ENERGY_DURATION = 0.8f;

		[SerializeField]
		private int _numberOfLineTypes;
		[SerializeField]
		private MgPerformingritualCrystal[] _crystals;
		[SerializeField]
		private MgPerformingritualLine[] _lines;
		[SerializeField]
		private MgPerformingritualCrystal _startCrystal;
		[SerializeField]
		private MgPerformingritualCrystal _endCrystal;
		[SerializeField]
		private Transform _energy;
		[SerializeField]
		private List<ActionStep> _stepsAfterFirstMove;
		[SerializeField]
		private List<ActionStep> _resetSteps;
		[SerializeField]
		private AudioClip _clickAndMoveSound;
		[SerializeField]
		private AudioClip _resetSound;

		private MgPerformingritualCrystal _currentCrystal;

		public override event Action<IMgStageState> OnStateUpdate;
		public override event Action OnStageCompleted;
		public override event Action OnStageFailed;

		public override void Init()
		{
			foreach (var crystal in _crystals)
			{
				var btn = crystal.GetComponent<Button>();
				if (btn != null)
				{
					btn.onClick.RemoveAllListeners();
					btn.onClick.AddListener(() =>
					{
						OnCrystalClick(crystal);
					});
				}
			}
		}

		public override IMgStageState GetDefaultState()
		{
			_currentCrystal = _startCrystal;
			return new State
			{
				Crystals = new List<int>()
			};
		}

		public override void UpdateState(State state)
		{
			_state = state;

			// An empty path means the energy is still on the start crystal; otherwise it sits on
			// the crystal at the last index.
			_currentCrystal = _state.Crystals.Count == 0 ? _startCrystal : _crystals[_state.Crystals[^1]];
			_energy.position = _currentCrystal.transform.position;
			var prevCrystal = _startCrystal;
			foreach (var crystal in _state.Crystals)
			{
				// Consecutive pairs are replayed starting from the start crystal, so [2,5] removes
				// the start-to-2 line and the 2-to-5 line. The replay passes true to
				// DeleteAllLinesOfType, whereas a live click passes false.
				var commonLine = GetCommonLineBetweenCrystals(prevCrystal, _crystals[crystal]);
				if (commonLine != null)
				{
					DeleteCommonLine(prevCrystal, _crystals[crystal], commonLine);
					_crystals[crystal].DeleteAllLinesOfType(commonLine.Type, true);
				}

				prevCrystal = _crystals[crystal];
			}

			if (_currentCrystal.DoesNeedReset())
			{
				OnStageFailed?.Invoke();
			}
		}

		public override void BeginStage(Action onComplete)
		{
			base.BeginStage(() =>
			{
				// Once a move has been made, the after-first-move steps are loaded again, matching
				// the Execute that runs on the first click.
				if (_state.Crystals.Count > 0)
				{
					Executor.Load(_stepsAfterFirstMove);
					onComplete?.Invoke();
				}
				else
				{
					onComplete?.Invoke();
				}
			});
		}

		public override void SetVisibleForReset(bool isVisible, Action onComplete)
		{
			if (!isVisible)
			{
				StaticInstance<AudioSystem>.Instance.PlayEffectSound(_resetSound);
				foreach (var crystal in _crystals)
				{
					crystal.ResetCrystal();
				}

				foreach (var line in _lines)
				{
					line.ResetLine();
				}

				_energy.GetComponent<Image>().DOFade(0, ENERGY_DURATION).OnComplete(() =>
				{
					onComplete?.Invoke();
				});
			}
			else
			{
				_energy.GetComponent<Image>().DOFade(1, ENERGY_DURATION);
				for (int i = 0; i < _lines.Length; i++)
				{
					_lines[i].gameObject.SetActive(true);

					var lineImage = _lines[i].GetComponent<Image>();
					lineImage.DOFade(1, ENERGY_DURATION);
					// All lines share one duration, so only the last line's fill completion runs
					// the reset steps and the callback.
					if (i != _lines.Length - 1)
					{
						lineImage.DOFillAmount(1, ENERGY_DURATION);
					}
					else
					{
						lineImage.DOFillAmount(1, ENERGY_DURATION).OnComplete(() =>
						{
							Executor.Execute(_resetSteps);
							onComplete?.Invoke();
						});
					}
				}
			}
		}

		public override bool CheckWin()
		{
			return _currentCrystal == _endCrystal;
		}

		public override IEnumerator Skip(bool isChained)
		{
			yield return null;
		}

		public void SetWinState()
		{
			// Replaces the path with a single entry for the end crystal and publishes it, so
			// CheckWin holds and a replay starts from the start crystal and goes to the end
			// crystal.
			_state = new State
			{
				Crystals = new List<int>()
			};
			_currentCrystal = _endCrystal;

			_state.Crystals.Add(Array.IndexOf(_crystals, _currentCrystal));

			OnStateUpdate?.Invoke(_state);
		}

		public void OnCrystalClick(MgPerformingritualCrystal crystal)
		{
			// Input stays locked for the whole move animation; it is released at the end of the
			// chain or below when there is no valid move.
			LockController.Instance.Lock(this);
			if (crystal != _currentCrystal)
			{
				MgPerformingritualLine commonLine;
				if ((commonLine = GetCommonLineBetweenCrystals(crystal, _currentCrystal)) != null)
				{
					if (_state.Crystals.Count == 0)
					{
						Executor.Execute(_stepsAfterFirstMove);
					}

					Vector3[] corners = new Vector3[4];
					commonLine.GetComponent<RectTransform>().GetWorldCorners(corners);
					// GetWorldCorners returns bottom-left, top-left, top-right and bottom-right,
					// so the 1-2 midpoint is the line's top and the 3-0 midpoint its bottom. The
					// energy first jumps to the end nearer the current crystal, then slides to the
					// far end while the line drains from that near end.
					bool isLineTopCloser = IsLineTopCloserToTheCurrrentCrystal(corners, crystal);
					Vector3 moveEnergyEnd = isLineTopCloser ? Vector3.Lerp(corners[3], corners[0], 0.5f) : Vector3.Lerp(corners[1], corners[2], 0.5f);
					Vector3 beginEnergyEnd = isLineTopCloser ? Vector3.Lerp(corners[1], corners[2], 0.5f) : Vector3.Lerp(corners[3], corners[0], 0.5f);

					StaticInstance<AudioSystem>.Instance.PlayEffectSound(_clickAndMoveSound);
					_energy.DOMove(beginEnergyEnd, 0.2f).OnComplete(() =>
					{
						_energy.DOMove(moveEnergyEnd, ENERGY_DURATION);
						var image = commonLine.GetComponent<Image>();
						image.fillOrigin = (int)(isLineTopCloser ? Image.OriginVertical.Bottom : Image.OriginVertical.Top);
						image.DOFillAmount(0, ENERGY_DURATION).OnComplete(() =>
						{
							crystal.DeleteAllLinesOfType(commonLine.Type, false);
							_energy.DOMove(crystal.transform.position, 0.2f).OnComplete(() =>
							{
								// The move is saved only after every animation step has finished.
								UpdateSave(crystal, commonLine);
								LockController.Instance.UnLock(this);
								if (CheckWin())
								{
									OnStageCompleted?.Invoke();
								}
								else if (_currentCrystal.DoesNeedReset())
								{
									OnStageFailed?.Invoke();
								}
							});
						});
					});
					return;
				}
			}

			LockController.Instance.UnLock(this);
		}

		private MgPerformingritualLine GetCommonLineBetweenCrystals(MgPerformingritualCrystal crystal1, MgPerformingritualCrystal crystal2)
		{
			// Returns the first line in crystal1's list that crystal2 also holds, or null if there
			// is none.
			return crystal1.Lines.Find(x => crystal2.Lines.Contains(x));
		}


		private void UpdateSave(MgPerformingritualCrystal newCrystal, MgPerformingritualLine commonLine)
		{
			DeleteCommonLine(newCrystal, _currentCrystal, commonLine);
			_currentCrystal = newCrystal;
			_state.Crystals.Add(Array.IndexOf(_crystals, _currentCrystal));

			OnStateUpdate?.Invoke(_state);
		}

		private void DeleteCommonLine(MgPerformingritualCrystal crystal1, MgPerformingritualCrystal crystal2, MgPerformingritualLine commonLine)
		{
			crystal1.DeleteLine(commonLine);
			crystal2.DeleteLine(commonLine);
			commonLine.gameObject.SetActive(false);
		}

		private bool IsLineTopCloserToTheCurrrentCrystal(Vector3[] corners, MgPerformingritualCrystal newCrystal)
		{
			// Compares the current and the new crystal by their distance to the line's top-left
			// corner.
			return Vector2.Distance(_currentCrystal.transform.position, corners[1]) < Vector2.Distance(newCrystal.transform.position, corners[1]);
		}

		#region internal classes
		public class State : IMgStageState
		{
			public List<int> Crystals;
		}
		#endregion
	}
}
