/*
 * Icon controller for multi-part items: it counts collected parts and allows dragging only once
 * all of them are present. The inventory sets Icons, calls Init, and then calls IncrementCounter
 * as each part is switched on; completion hides the counter text and refreshes the plus marker.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class MultiIconController : IconController
{
    [SerializeField] private GameObject _text;

    private List<Sprite> _icons;
    private int _counter;

    public List<Sprite> Icons
    {
        get => _icons;
        set => _icons = value;
    }

    public int Counter
    {
        get => _counter;
        set => _counter = value;
    }

    public override void Init()
    {
        base.Init();
        if (_counter != _icons.Count) //if any or no icons for multipart item
            _isReadyToDrag = false;
        else
            _text.SetActive(false);
    }

    /// <summary>
    /// The text shows progress as collected/total, e.g. 2/3 after the second of three parts.
    /// </summary>
    public void IncrementCounter()
    {
        _counter++;
        _text.gameObject.GetComponent<TextMeshProUGUI>().text =
            _counter.ToString() + "/" + _icons.Count.ToString();
        if (_counter == _icons.Count)
        {
            _text.SetActive(false);
            _isReadyToDrag = true;
            Inventory.Instance.SetPlusActive(gameObject);
        }
    }

    public bool IsMultiItemComplete()
    {
        return _isReadyToDrag;
    }
}
