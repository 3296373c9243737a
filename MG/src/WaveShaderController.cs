/*
 * Gives the Image its own copy of its material and writes the serialized wave parameters and the
 * rect's size into shader properties. UpdateParameters runs only from Start, so later field
 * changes are not applied.
 */
using UnityEngine;
using UnityEngine.UI;

public class WaveShaderController : MonoBehaviour
{
    [Header("Parameters to set in Start():")]
    [SerializeField] private float _speed=5;
    [SerializeField] private float _amplitude=5;
    [SerializeField] private float _frequency=0.2f;
    [SerializeField] private float _scale=1;
    private float _height=1;
    private float _width=1;
    [SerializeField] private float _timeDelta=0;
    [SerializeField] private float _angle=0;

    private Material _material;

    private void Start()
    {
        // Copying the material keeps other Images that share the original from receiving these
        // parameters.
        _material = new Material(GetComponent<Image>().material);
        GetComponent<Image>().material = _material;

        var rectTransform = GetComponent<RectTransform>();
        // sizeDelta[1] is the height and [0] the width; they match the drawn size only when the
        // anchors do not stretch.
        _height = rectTransform.sizeDelta[1];
        _width = rectTransform.sizeDelta[0];

        UpdateParameters();
    }
    private void UpdateParameters()
    {
        _material.SetFloat("_Speed", _speed);
        _material.SetFloat("_TimeDelta", _timeDelta);
        _material.SetFloat("_Amplitude", _amplitude);
        _material.SetFloat("_Frequency", _frequency);
        _material.SetFloat("_Scale", _scale);
        _material.SetFloat("_Height", _height);
        _material.SetFloat("_Width", _width);
        _material.SetFloat("_Angle", _angle);
    }
}
