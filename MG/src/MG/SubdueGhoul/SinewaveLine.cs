/*
 * Draws an animated wave on the attached LineRenderer every frame from three coefficients.
 * Initialize must run before SetParameter or SetAlpha, since it allocates the coefficients, sets
 * the point count and captures the authored gradient that alpha fades scale.
 */
using DG.Tweening;
using UnityEngine;

namespace MG.SubdueGhoul
{
    public class SinewaveLine : MonoBehaviour
    {
        [SerializeField] private float _waveSpeed = 1f;

        /// <summary>
        /// Coefficients a, b and c; all start at zero, which keeps the line flat until b is set.
        /// </summary>
        private float[] _parameters;

        [SerializeField] private float _length;
        [SerializeField] private float _pointsPerLength;
        [SerializeField] private Color _color;

        private LineRenderer _lineRenderer;
        private Gradient _originalGradient;
        private float _currentAlpha;
        private Color _currentColor;

        public void Initialize()
        {
            _parameters = new float[3];

            _lineRenderer = GetComponent<LineRenderer>();
            // Truncated division: _length 10 and _pointsPerLength 0.1 give 100 points.
            _lineRenderer.positionCount = (int)(_length / _pointsPerLength);

            _currentColor = _color;
            _originalGradient = _lineRenderer.colorGradient;
            _currentAlpha = 1f;

            Draw();
        }

        private void Draw()
        {
            float xStart = -1 * _length;
            float xFinish = _length;

            for (int currentLinePoint = 0; currentLinePoint < _lineRenderer.positionCount; currentLinePoint++)
            {
                // Progress runs from 0 at the first point to 1 at the last, so x spans -_length to
                // _length.
                float progress = (float)currentLinePoint / (_lineRenderer.positionCount - 1);
                float x = Mathf.Lerp(xStart, xFinish, progress);
                var result = CalculateYFormula(x);
                _lineRenderer.SetPosition(currentLinePoint, new Vector3(x, result, 0));
            }
        }

        private float CalculateYFormula(float x)
        {
            float a = _parameters[0];
            float b = _parameters[1];
            float c = _parameters[2];
            float tau = Mathf.PI * 2;
            // a scales spatial frequency and time scrolls the phase. The envelope equals b * (1 -
            // c * (|x| + 1)): with b = 1 and c = 0.5 it is 0.5 at x = 0 and 0 at x = 1, while c =
            // 0 gives a flat amplitude b.
            return Mathf.Sin(x * tau * a + Time.timeSinceLevelLoad * _waveSpeed) *
                (b + ((-1 * b * Mathf.Abs(x)) - b) * c);
        }

        private void Update()
        {
            Draw();
        }

        public void SetParameter(int index, float value, bool useAnim = true)
        {
            if (useAnim)
            {
                // Tweens from the current coefficient to the new one over 0.25 s.
                DOTween.To(newValue => _parameters[index] = newValue, _parameters[index], value, .25f);
            }
            else
            {
                _parameters[index] = value;
            }
        }

        public void ResetColor()
        {
            SetAlpha(1);
        }

        public Tween SetAlpha(float value)
        {
            // Returns the 0.5 s tween so callers can chain OnComplete.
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
                // Scales the authored alpha rather than the current one, so repeated fades do not
                // compound.
                alphaKeys[i] = new GradientAlphaKey(key.alpha * _currentAlpha, key.time);
            }

            gradient.SetKeys(_lineRenderer.colorGradient.colorKeys, alphaKeys);
            _lineRenderer.colorGradient = gradient;
        }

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
