/*
 * Makes an object pulse by scaling its local X and Y independently around the scale it had at
 * Awake, leaving Z untouched. Awake records the starting scale, draws a random period and
 * percentage amplitude for each axis from the serialized ranges, and starts a coroutine that runs
 * for the object's whole life, rewriting localScale every frame. Each axis keeps its own timer and
 * period, so the two axes drift out of phase with each other.
 */
using System.Collections;
using UnityEngine;
// Пульсация объекта
public class AnimLevitationScale : MonoBehaviour
{
    [Header("Scale X")]
    [SerializeField] private float _minScaleXTime = 2f;
    [SerializeField] private float _maxScaleXTime = 4f;
    /// <summary>
    /// Amplitudes are percentages of the starting scale: 8 means the axis swings between 92% and
    /// 108% of its start value.
    /// </summary>
    [SerializeField] private float _minScaleXAmplitude = 5f;
    [SerializeField] private float _maxScaleXAmplitude = 10f;

    [Header("Scale Y")]
    [SerializeField] private float _minScaleYTime = 2f;
    [SerializeField] private float _maxScaleYTime = 4f;
    [SerializeField] private float _minScaleYAmplitude = 5f;
    [SerializeField] private float _maxScaleYAmplitude = 10f;

    private float _startScaleX;
    private float _startScaleY;
    private float _startScaleZ;

    private float _speedScaleXTime;				// время изменения от минимального до максимального масштабирования
    private float _scaleXAmplitude;				// амплитуда масштабирования по оси X

    private float _speedScaleYTime;				// время изменения от минимального до максимального масштабирования
    private float _scaleYAmplitude;				// амплитуда масштабирования по оси Y

    void Awake()
    {
        _startScaleX = transform.localScale.x;
        _startScaleY = transform.localScale.y;
        _startScaleZ = transform.localScale.z;

        // Period and amplitude are drawn once here and stay fixed for the component's lifetime.
        _speedScaleXTime = Random.Range(_minScaleXTime, _maxScaleXTime);
        _scaleXAmplitude = Random.Range(_minScaleXAmplitude, _maxScaleXAmplitude);

        _speedScaleYTime = Random.Range(_minScaleYTime, _maxScaleYTime);
        _scaleYAmplitude = Random.Range(_minScaleYAmplitude, _maxScaleYAmplitude);

        StartCoroutine(AnimateSpriteAlphaCoroutine());
    }

    IEnumerator AnimateSpriteAlphaCoroutine()
    {
        float timeScaleX = 0f;
        float timeScaleY = 0f;

        while (true)
        {
            timeScaleX += Time.deltaTime;
            timeScaleX %= _speedScaleXTime;
            // The factor falls linearly from 1 at the start of the period to 0 at its middle and
            // back to 1. With a period of 4, at time 1 it is |1 - 2| / 2 = 0.5.
            float speedMultiplayerRotation = Mathf.Abs(timeScaleX - _speedScaleXTime / 2f ) / (_speedScaleXTime / 2f);

            timeScaleY += Time.deltaTime;
            timeScaleY %= _speedScaleYTime;
            float speedMultiplayerScale = Mathf.Abs(timeScaleY - _speedScaleYTime / 2f) / (_speedScaleYTime / 2f);

            // Cos of factor times PI maps 1 to -1 and 0 to 1, so each axis is at its minimum at
            // the period's start and its maximum at the middle. With start 1 and amplitude 8, the
            // axis moves between 0.92 and 1.08.
            transform.localScale = new Vector3(_startScaleX * (100 + Mathf.Cos(speedMultiplayerRotation * Mathf.PI) * _scaleXAmplitude) / 100, _startScaleY * (100 + Mathf.Cos(speedMultiplayerScale * Mathf.PI) * _scaleYAmplitude) / 100, _startScaleZ);

            yield return null;
        }
    }
}
