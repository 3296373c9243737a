/*
 * Draws a scrolling sine wave on the attached LineRenderer every frame from an amplitude and a
 * frequency. Setup runs in Awake, so the point count and authored gradient are captured before any
 * caller sets values. SetAmplitude and SetFrequency add a fixed offset to the given value and
 * tween by default. SetAlpha fades the line by scaling the authored gradient.
 */
using DG.Tweening;
using UnityEngine;

namespace MG.SubdueGhoul
{
    public class SinewaveLineOld : MonoBehaviour
    {
        [SerializeField]
        private float _waveAmplitude = 1f;

        [SerializeField]
        private float _waveFrequency = 0.1f;

        [SerializeField]
        private float _waveSpeed = 1f;

        /// <summary>
        /// Offsets added to every set value, so a count of zero still shows a wave of amplitude 0.4
        /// and frequency 0.05 with these defaults.
        /// </summary>
        [SerializeField]
        private float _amplitudeOffset = 0.4f;

        [SerializeField]
        private float _frequencyOffset = 0.05f;

        [SerializeField]
        private float _length;

        [SerializeField]
        private float _pointsPerLength;

        [SerializeField]
        private Color _color;

        private LineRenderer _lineRenderer;
        private Gradient _originalGradient;
        private float _currentAlpha;
        private Color _currentColor;

        private void Awake()
        {
            _lineRenderer = GetComponent<LineRenderer>();
            // Truncated division of _length by _pointsPerLength; the points are spread evenly from
            // -_length to _length.
            _lineRenderer.positionCount = (int)(_length / _pointsPerLength);

            _currentColor = _color;
            _originalGradient = _lineRenderer.colorGradient;
            _currentAlpha = 1f;

            Draw();
        }

        private void Draw()
        {
            float xStart = -1 * _length;
            float tau = Mathf.PI * 2;
            float xFinish = _length;

            for (int currentLinePoint = 0; currentLinePoint < _lineRenderer.positionCount; currentLinePoint++)
            {
                float progress = (float)currentLinePoint / (_lineRenderer.positionCount - 1);
                float x = Mathf.Lerp(xStart, xFinish, progress);

                // With _waveFrequency 0.1 one full cycle spans 10 units of x; time shifts the
                // phase at _waveSpeed radians per second.
                float y = Mathf.Sin(x * tau * _waveFrequency + Time.timeSinceLevelLoad * _waveSpeed) * _waveAmplitude;

                _lineRenderer.SetPosition(currentLinePoint, new Vector3(x, y, 0));
            }
        }

        private void Update()
        {
            Draw();
        }

        public void SetFrequency(float value, bool useAnim = true)
        {
            // Example: a value of 0.3 with the default offset becomes 0.35.
            float newValue = _frequencyOffset + value;

            if (useAnim)
            {
                // The tween runs from the current frequency to the offset value over 0.25 s.
                DOTween.To(newValue => _waveFrequency = newValue, _waveFrequency, newValue, .25f);
            }
            else
            {
                _waveFrequency = newValue;
            }
        }

        public void SetAmplitude(float value, bool useAnim = true)
        {
            float newValue = _amplitudeOffset + value;

            if (useAnim)
            {
                // Same tween as SetFrequency, applied to the amplitude.
                DOTween.To(newValue => _waveAmplitude = newValue, _waveAmplitude, newValue, .25f);
            }
            else
            {
                _waveAmplitude = newValue;
            }
        }

        public void ResetColor()
        {
            SetAlpha(1);
        }

        /// <summary>
        /// Fades over 0.5 s from the current alpha and returns the tween for chaining.
        /// </summary>
        public Tween SetAlpha(float value)
        {
            return DOTween.To(newValue =>
            {
                _currentAlpha = newValue;
                UpdateAlpha();
            }, _currentAlpha, value, .5f);
        }

        private void UpdateAlpha()
        {
            var gradient = new Gradient();
            var alphaKeys = new GradientAlphaKey[_originalGradient.alphaKeys.Length];

            for (int i = 0; i < _originalGradient.alphaKeys.Length; i++)
            {
                var key = _originalGradient.alphaKeys[i];
                // Each key keeps its time, and its authored alpha is scaled by _currentAlpha, so
                // repeated fades do not compound.
                alphaKeys[i] = new GradientAlphaKey(key.alpha * _currentAlpha, key.time);
            }

            gradient.SetKeys(_lineRenderer.colorGradient.colorKeys, alphaKeys);
            _lineRenderer.colorGradient = gradient;
        }

        /// <summary>
        /// Replaces every colour key with _currentColor at the authored key times, keeping the
        /// current alpha keys.
        /// </summary>
        private void UpdateColor()
        {
            var gradient = new Gradient();
            var colorKeys = new GradientColorKey[_originalGradient.colorKeys.Length];

            for (int i = 0; i < _originalGradient.colorKeys.Length; i++)
            {
                var key = _originalGradient.colorKeys[i];
                colorKeys[i] = new GradientColorKey(_currentColor, key.time);
            }

            gradient.SetKeys(colorKeys, _lineRenderer.colorGradient.alphaKeys);
            _lineRenderer.colorGradient = gradient;
        }
    }
}
