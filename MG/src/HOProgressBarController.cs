/*
 * Shows progress by turning on the first Value indicator objects and turning off the rest,
 * refreshing at Start and after each change. Increment, decrement and set share one list of
 * senders, so each sender can change Value only once in total.
 */
using System.Collections.Generic;
using UnityEngine;

public class HOProgressBarController : MonoBehaviour
{
    [SerializeField]
    private GameObject[] ProgressBarIndicators;
    public int Value;

    private List<object> _sendersList = new List<object>();
    
    private void Start()
    {
        UpdateIndicators();
    }


    private void UpdateIndicators()
    {
        for (var i = 0; i < ProgressBarIndicators.Length; i++)
        {
            // Example: with five indicators and Value 2, indices 0 and 1 are active and 2 to 4 are
            // inactive; a Value of 0 or below hides all of them.
            ProgressBarIndicators[i].SetActive(i < Value);
        }
    }

    public void IncrementValue(object sender)
    {
        if (!_sendersList.Contains(sender))
        {
            _sendersList.Add(sender);
            
            Value++;
            UpdateIndicators();
        }
    }

    public void DecrementValue(object sender)
    {
        if (!_sendersList.Contains(sender))
        {
            _sendersList.Add(sender);

            Value--;
            UpdateIndicators();
        }
    }
    public void SetValue(object sender, int newValue)
    {
        if (!_sendersList.Contains(sender))
        {
            _sendersList.Add(sender);

            Value = newValue;
            UpdateIndicators();
        }
    }
}
