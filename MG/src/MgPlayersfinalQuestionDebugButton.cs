/*
 * A debug button that toggles a common-player save key between absent and set to 1. It shows green
 * when the key exists and red when it does not.
 */
using Newtonsoft.Json;
using System;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class MgPlayersfinalQuestionDebugButton : MonoBehaviour
{
    public string SaveKey;

    private Button _button;
    private Image _image;

    void Start()
    {
        _button = GetComponent<Button>();
        _image = GetComponent<Image>();

        _button.onClick.AddListener(() =>
        {
            if (SaverAdapter.CommonPlayerHasKey(SaveKey))
            {
                SaverAdapter.CommonPlayerDeleteKey(SaveKey);
            }
            else
            {
                SaverAdapter.CommonPlayerSetInt(SaveKey, 1);
            }

            UpdateColor();
        });

        // Paints the color once at start so it matches the stored key before any click.
        UpdateColor();
    }

    private void UpdateColor()
    {
        _image.color = SaverAdapter.CommonPlayerHasKey(SaveKey) ? Color.green : Color.red;
    }
}
