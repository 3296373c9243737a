/*
 * Drives an Image's fillAmount in equal steps for an integer progress value from 0 to size, either
 * set at once or tweened with DOTween. Init must run first to set the step and cache the Image.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class MgProgressBar : MonoBehaviour
{
    private Image _filledImage;
    private int _size;
    private float _step;
    private float _tweenDuration;

    public void Init(int size, float tweenDuration)
    {
        _size = size;
        _tweenDuration = tweenDuration;
        // A size of 4 gives a step of 0.25, so a value of 3 fills 0.75.
        _step = 1f / _size;
        _filledImage = GetComponent<Image>();
    }

    public void SetProgress(int newValue, bool shouldBeAnimated = false, System.Action callback = null)
    {
        // An out-of-range value is ignored with a warning, and the callback does not run.
        if (newValue > _size || newValue < 0)
        {
            Debug.LogWarning("MgProgressBar: newValue is bigger than the size or below 0.");
            return;
        }

        if (shouldBeAnimated)
        {
            // The callback runs only after the tween completes.
            _filledImage.DOFillAmount(_step * newValue, _tweenDuration).OnComplete(() =>
            {
                callback?.Invoke();
            });
        }
        else
        {
            _filledImage.fillAmount = _step * newValue;
            callback?.Invoke();
        }
    }
}
