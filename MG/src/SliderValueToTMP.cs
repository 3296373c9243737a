/*
 * Mirrors a slider's value into a text label as a rounded percentage, e.g. 42.6 shows "43%", on
 * every value change and on direct SetValueText calls.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Slider))]
public class SliderValueToTMP : MonoBehaviour
{
      [SerializeField]
      private TMP_Text _text;
      
      private Slider _slider;

      private void Awake()
      {
          _slider = GetComponent<Slider>();
          _slider.onValueChanged.AddListener(OnValueChanged);
      }
      
      private void OnValueChanged(float value)
      {
          SetValueText(value);
      }

      public void SetValueText(float value) => _text.text = Mathf.Round(value) + "%";
}
