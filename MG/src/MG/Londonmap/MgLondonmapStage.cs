/*
 * Runs a map-linking stage. Each point is given a choice from its fan, and two points are joined
 * when they form one of the listed relations and both hold their winning choice. Choice clicks
 * feed OnChoiceClicked, which starts a rubber-band line from a first point, completes a relation,
 * or moves the line's start to another point. Pointer enter, exit and click events tell the line
 * which point to snap to. The state holds one chosen index per point and one flag per relation,
 * and the stage is won once every flag is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MG.Base;
using UnityEngine;
using UnityEngine.InputSystem;

namespace MG.Londonmap
{
	[RequireComponent(typeof(CanvasGroup))]
	public class MgLondonmapStage : MG.Base.AMgStageController<MgLondonmapStage.State>
	{
		public class State : MG.Base.IMgStageState
		{
			/// <summary>
			/// One flag per entry of _winRelations, set once that link is made.
			/// </summary>
			public bool[] RelationsState;
			/// <summary>
			/// Chosen choice index per entry of _points, -1 when no choice is chosen.
			/// </summary>
			public int[] PointsState;
		}
		
		[Serializable]
		public class Relation
		{
			public CanvasGroup RelationLine;

			/// <summary>
			/// The two ends of the relation; GetRelationId accepts them in either order.
			/// </summary>
			public MgLondonmapPoint[] Points = new MgLondonmapPoint[2];
			/// <summary>
			/// When non-empty, passed to InterfaceController once the relation is made.
			/// </summary>
			public string BbtKey;
		}
		
		[SerializeField] private MgLondonmapPoint[] _points;
		[SerializeField] private Relation[] _winRelations;

		[SerializeField]
		private MgLondonmapPointsConnector _pointsConnector;

		[SerializeField]
		private GameObject _line;

		/// <summary>
		/// Radius of a point; twice this value is trimmed from the line when it snaps to an end
		/// point.
		/// </summary>
		[SerializeField]
		private float _radius;

		[SerializeField]
		private AudioClip _clickSfx;

		[SerializeField]
		private AudioClip _setLineSfx;

		/// <summary>
		/// -1 matches SetImage's case that restores the original sprite.
		/// </summary>
		private int _defaultPointState = -1;

		/// <summary>
		/// Copy of each point's WinChoiceNum, indexed like _points.
		/// </summary>
		private int[] _winChoices;
		private MgLondonmapPoint _currentPoint;
		private bool _isLineDrag;
		private GameObject _lineStartObject;
		private GameObject _lineEndObject;
		private Coroutine _dragCoroutine;
		/// <summary>
		/// Set once an end point has been clicked, which freezes _lineEndObject against enter and
		/// exit events until the next choice click.
		/// </summary>
		private bool _isClicked;

		/// <summary>
		/// True while the pointer is over a point, so Update does not treat that press as a press
		/// on empty space.
		/// </summary>
		private bool _isMouseOverCircle;

		public override event Action<IMgStageState> OnStateUpdate;

		public override event Action OnStageCompleted;

		public override event Action OnStageFailed = () => { };

		private void Update()
		{
			if (_isLineDrag)
			{
				// A press away from any point goes to PointsReset, which closes open choices or,
				// if none are open, cancels the drag.
				if (Mouse.current.leftButton.wasPressedThisFrame && _isMouseOverCircle == false)
				{
					PointsReset();
				}
			}
		}

		public override void Init()
		{
			_winChoices = new int[_points.Length];
			for (var i = 0; i < _points.Length; i++)
			{
				var point = _points[i];
				point.Init(_pointsConnector, _clickSfx);
				_winChoices[i] = point.WinChoiceNum;

				point.OnChoiceClicked += OnChoiceClicked;
				point.OnEnter += OnPointEnter;
				point.OnExit += OnPointExit;
				point.OnClick += OnPointClick;
			}
		}

		public override IMgStageState GetDefaultState()
		{
			var state = new State
			{
				RelationsState = new bool[_winRelations.Length],
				PointsState = new int[_points.Length]
			};
			// Every point starts with no choice, e.g. three points give { -1, -1, -1 }.
			Array.Fill(state.PointsState, _defaultPointState);
			return state;
		}

		public override void UpdateState(State state)
		{
			_state = state;

			// Restores point sprites and relation lines, and points whose relation is already made
			// stop taking pointer input.
			for (var i = 0; i < _points.Length; i++)
			{
				var point = _points[i];
				point.SetImage(_state.PointsState[i]);
			}

			for (var i = 0; i < _winRelations.Length; i++)
			{
				var isDone = _state.RelationsState[i];
				var relation = _winRelations[i];
				SetRelation(i, isDone);
				relation.Points[0].SetActive(!isDone);
				relation.Points[1].SetActive(!isDone);
			}

			// Closes any open choices and drops any half-made link, since neither is part of the
			// restored state.
			_pointsConnector.SetCurrentChoicesPoint(null);

			if (_currentPoint != null)
			{
				if (_isLineDrag)
					StopDrag();
				_currentPoint.SetCurrentPoint(false);
				_currentPoint = null;
			}
		}

		public override void SetVisibleForReset(bool isVisible, Action onComplete)
		{
			// Fades the whole stage over half a second before signalling.
			GetComponent<CanvasGroup>().DOFade(isVisible ? 1f : 0f, 0.5f).OnComplete(() =>
			{
				onComplete?.Invoke();
			});
		}

		public override bool CheckWin()
		{
			// Won when no relation flag is false; an empty relation list also counts as won.
			return Array.Exists(_state.RelationsState, x => !x) == false;
		}

		public override IEnumerator Skip(bool isChained)
		{
			// Input stays locked while the stage fades out, is set to the winning choices with
			// every relation made, and fades back in.
			LockController.Instance.Lock(this);

			yield return GetComponent<CanvasGroup>().DOFade(0f, 0.5f).WaitForCompletion();

			for (int i = 0; i < _state.PointsState.Length; i++)
			{
				_state.PointsState[i] = _winChoices[i];
			}

			for (int i = 0; i < _state.RelationsState.Length; i++)
			{
				_state.RelationsState[i] = true;
			}

			UpdateState(_state);
			
			yield return GetComponent<CanvasGroup>().DOFade(1f, 0.5f).WaitForCompletion();

			OnStateUpdate?.Invoke(_state);
			LockController.Instance.UnLock(this);

			if (CheckWin())
			{
				OnStageCompleted?.Invoke();
			}
		}

		private void OnChoiceClicked(MgLondonmapPoint point, int choiceId)
		{
			// A new choice click clears the snap target, so the next enter event may set it again.
			_isClicked = false;
			_lineEndObject = null;
			var id = Array.IndexOf(_points, point);
			// No start point yet: this point becomes the start and the line begins following the
			// pointer.
			if (_currentPoint == null)
			{
				_currentPoint = point;
				point.SetCurrentPoint(true);

				_isLineDrag = true;
				_lineStartObject = point.gameObject;
				_dragCoroutine = StartCoroutine(Drag());
			}
			else if (_currentPoint != point)
			{
				var currentPointId = Array.IndexOf(_points, _currentPoint);
				var relationId = GetRelationId(point, _currentPoint);
				// A link forms only when the pair is listed, the start point already holds its
				// winning choice, and this click picks the winning choice here; e.g. winning
				// choices 2 and 0 need the start at 2 and this click at 0.
				if ((relationId != -1) && (_state.PointsState[currentPointId] == _winChoices[currentPointId]) &&
				    (choiceId == _winChoices[id]))
				{
					// Both ends stop taking pointer input, the drag line is hidden and the
					// permanent relation line appears.
					_currentPoint.SetActive(false);
					point.SetActive(false);
					_line.SetActive(false);
					SetRelation(relationId, true);
					_currentPoint.SetCurrentPoint(false);
					_currentPoint = null;
					_state.RelationsState[relationId] = true;
					var bbtKey = _winRelations[relationId].BbtKey;
					if (!String.IsNullOrEmpty(bbtKey))
					{
						InterfaceController.Instance.ShowBbtRequest(bbtKey);
					}

					if (_setLineSfx != null)
						StaticInstance<AudioSystem>.Instance.PlayEffectSound(_setLineSfx);
				}
				else
				{
					// Any other click on a second point moves the start of the line there.
					_lineStartObject = point.gameObject;
					_currentPoint.SetCurrentPoint(false);
					_currentPoint = point;
					point.SetCurrentPoint(true);
				}
			}

			// The choice is recorded in every branch, including a repeat click on the start point.
			_state.PointsState[id] = choiceId;
			OnStateUpdate?.Invoke(_state);

			if (CheckWin())
			{
				OnStageCompleted?.Invoke();
			}
		}

		private void SetRelation(int id, bool isVisible = true)
		{
			var alpha = isVisible ? 1 : 0;
			_winRelations[id].RelationLine.alpha = alpha;
		}

		/// <summary>
		/// Looks up a relation by its two ends in either order and returns -1 when the pair is not
		/// listed.
		/// </summary>
		private int GetRelationId(MgLondonmapPoint point1, MgLondonmapPoint point2)
		{
			for (var i = 0; i < _winRelations.Length; i++)
			{
				var relation = _winRelations[i];
				if ((relation.Points[0] == point1 && relation.Points[1] == point2) ||
				    (relation.Points[0] == point2 && relation.Points[1] == point1))
				{
					return i;
				}
			}

			return -1;
		}

		private void PointsReset()
		{
			// Open choices are closed first; only a press with no choices open cancels the drag.
			if (_pointsConnector.HideShownChoices() == false && _currentPoint != null)
			{
				StopDrag();
				_currentPoint.SetCurrentPoint(false);
				_currentPoint = null;
			}
		}

		/// <summary>
		/// Stretches the line between the start point and either the pointer or the snapped end
		/// point. With an end point, two radii are taken off the length, e.g. centres 100 apart
		/// with a radius of 10 give 80. The line is centred between the two positions and rotated
		/// by the arctangent of the slope, with 180 degrees added when the start lies to the right,
		/// because the arctangent alone covers only half a turn.
		/// </summary>
		private void CalculateDragLine(GameObject line)
		{
			var point2 = _lineStartObject.transform.position;
			var point1 = (Vector3)DragDropHelpMethods.GetPointerPosition();
			var distance = Vector3.Distance(point2, point1);

			// A pointer exactly on the start point leaves the line as it is.
			if (distance != 0)
			{
				if (_lineEndObject)
				{
					point1 = _lineEndObject.transform.position;
					distance = Vector3.Distance(point2, point1);
					distance -= (_radius * 2);
				}

				line.GetComponent<RectTransform>().sizeDelta =
					new Vector2(distance, line.GetComponent<RectTransform>().rect.height);
				line.transform.position = (point2 + point1) / 2;

				var deltaY = point2.y - point1.y;
				var deltaX = point2.x - point1.x;
				// A vertical line would divide by zero, so its rotation is left unchanged.
				if (deltaX == 0) return;
				var angle = Mathf.Atan(deltaY / deltaX) * 180 / Mathf.PI;
				angle = (point2.x > point1.x) ? angle + 180 : angle;
				line.transform.rotation = (Quaternion.Euler(0f, 0f, angle));
			}
		}

		private IEnumerator Drag()
		{
			GetRelationId(_lineStartObject.GetComponent<MgLondonmapPoint>(), _currentPoint);
			var line = _line;
			// Starts at zero length on the start point and is then recomputed every frame while
			// _isLineDrag stays set.
			line.transform.position = _lineStartObject.transform.position;
			line.GetComponent<RectTransform>().sizeDelta =
				new Vector2(0, line.GetComponent<RectTransform>().rect.height);
			CalculateDragLine(line);
			line.SetActive(true);
			while (_isLineDrag)
			{
				CalculateDragLine(line);
				yield return null;
			}

			yield return null;
		}

		private void StopDrag()
		{
			_isLineDrag = false;
			// The flag is cleared and the coroutine stopped before the line is hidden.
			StopCoroutine(_dragCoroutine);
			RemoveLine();
		}

		private void OnPointEnter(GameObject point)
		{
			// Hovering sets the snap target only while no end point has been clicked.
			if (!_isClicked)
			{
				_isMouseOverCircle = true;
				_lineEndObject = point;
			}
		}

		private void OnPointClick(GameObject point)
		{
			if (_currentPoint != null)
			{
				_lineEndObject = point;
				_isClicked = true;
			}
		}

		private void OnPointExit(GameObject point)
		{
			if (!_isClicked)
			{
				_isMouseOverCircle = false;
				_lineEndObject = null;
			}
		}

		private void RemoveLine()
		{
			var canvasGroup = _line.GetComponent<CanvasGroup>();
			_line.SetActive(false);
			// Alpha is put back to 1 after hiding, ready for the next drag.
			canvasGroup.alpha = 1;
		}
	}
}
