/*
 * Wraps a Button with a tooltip label, setting the shown text and the GameObject name together and
 * adding or clearing click listeners.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class CheaterButtonSetter : MonoBehaviour
{
	[SerializeField] protected TextMeshProUGUI _tooltip;
	private Button _batton;

	public virtual void SetName(string name)
	{
		_tooltip.text = name;
		this.gameObject.name = name;
	}

	public void SetListener(UnityEngine.Events.UnityAction listener = null)
	{
		if(TryGetButton(out Button button))
			button.onClick.AddListener(listener);
	}

	public void RemoveListener()
	{
		// RemoveAllListeners clears only listeners added in code, not those set in the inspector.
		if(TryGetButton(out Button button))
			button.onClick.RemoveAllListeners();
	}

	private bool TryGetButton(out Button button)
	{
		button = _batton;
		// The Button is looked up once and cached for later calls.
		if(_batton == null)
		{
			if(TryGetComponent(out _batton))
			{
				button = _batton;
				return true;
			}
			else
				return false;
		}
		else
			return true;
	}
}
