/*
 * Shows one quick save's name and forwards its load and delete button clicks to callbacks, passing
 * this view along.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class QuickSaveView : MonoBehaviour
{
	[SerializeField] private TMP_Text _name;
	[SerializeField] private Button _loadButton;
	[SerializeField] private Button _deleteButton;

	public string Name => _name.text;

	public void SetUp(string name, Action<QuickSaveView> load, Action<QuickSaveView> delete)
	{
		this._name.text = name;
		// The lambdas capture this view, so one handler can tell which row was clicked.
		_loadButton.onClick.AddListener(() => load(this));
		_deleteButton.onClick.AddListener(() => delete(this));
	}
}
