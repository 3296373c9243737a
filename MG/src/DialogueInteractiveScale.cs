/*
 * Shows an integer level as a row of images where the first `value` are opaque and the rest
 * transparent. SetState sets all alphas at once, while UpdateState fades only the images between
 * the old and the new level.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class DialogueInteractiveScale : MonoBehaviour
{
    [SerializeField] private List<Image> _images;

    private int _state;
    
    public void SetState(int value)
    {
        _state = value;

        for (var i = 0; i < _images.Count; i++)
        {
            var c = _images[i].color;
            c.a = i < _state ? 1 : 0;
            
            _images[i].color = c;
        }
    }

    public void UpdateState(int value)
    {
        // From old level 2 to new level 5, images 2, 3 and 4 fade to alpha 1. From 5 back to 2,
        // the same images fade to 0.
        var c1 = value > _state ? value : _state;
        var c0 = value < _state ? value : _state;
        var direction = value > _state ? 1 : 0;
        
        _state = value;

        // Values above _images.Count only reach the last image here, as in SetState.
        for (var i = c0; i < c1 && i < _images.Count; i++)
        {
            var c = _images[i].color;
            
            c.a = direction;
            
            _images[i].DOColor(c, 0.3f);
        }
    }
}
