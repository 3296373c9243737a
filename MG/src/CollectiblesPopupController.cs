/*
 * Hover popup that shows a collectible's name and an optional description at the mouse position,
 * growing from zero scale.
 */
using TMPro;
using DG.Tweening;
using UnityEngine;

public class CollectiblesPopupController : PopupController
{
    [SerializeField] private TextMeshProUGUI _nameText; 
    [SerializeField] private TextMeshProUGUI _descriptionText;

    #region AWAKE/DESTROY METHODS

    protected override void Awake()
    {
        base.Awake();
        // The scale-up starts only after a delay equal to its own duration.
        _waitTime = TWEEN_TIME;
    }

    protected override void GetTextComponent() { }

    public void Show(string name, string description)
    {
        CheckAndKillScaleTween();
        transform.localScale = Vector3.zero;
        transform.position = GetMousePos();
        _nameText.text = name;

        if (description != null)
        {
            _descriptionText.gameObject.SetActive(true);
            _descriptionText.text = description;
        }
        else _descriptionText.gameObject.SetActive(false);

        // Runs on unscaled time, so it still plays while time scale is zero, and it is linked to
        // this object so it is killed when the object is destroyed.
        _currentTween = transform.DOScale(1, TWEEN_TIME).SetUpdate(true).SetDelay(_waitTime).SetLink(gameObject);
    }

    #endregion
}
