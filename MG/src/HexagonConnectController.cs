/*
 * Shows one connection segment of a hexagon tile with a sprite and a light. _isConnected means
 * both are lit, and _isShown means only the sprite is lit. Fades and drag sorting orders act on
 * that state, and the base sorting orders are captured in Awake.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class HexagonConnectController : MonoBehaviour
{
    [SerializeField]
    private SpriteRenderer _sprite;
    [SerializeField]
    private int _spriteDragLayer;
    [SerializeField]
    private SpriteRenderer _light;
    [SerializeField]
    private int _lightDragLayer;

    private bool _isConnected;
    public bool IsConnected { get => _isConnected; private set => _isConnected = value; }
    private bool _isShown;
    private int _spriteBaseLayer;
    private int _lightBaseLayer;

    private void Awake()
    {
        _spriteBaseLayer = _sprite.sortingOrder;
        _lightBaseLayer = _light.sortingOrder;
    }

    public void AddConnection()
    {
        _isConnected = true;
        _isShown = true;
        _sprite.color = new Color(255, 255, 255, 255);
        _light.color = new Color(255, 255, 255, 255);
    }

    /// <summary>
    /// Lights only the sprite as a hint, and IsConnected stays false, so a later AddConnection
    /// still counts this segment.
    /// </summary>
    public void AddRemainConection()
    {
        _isShown = true;
        _sprite.color = new Color(255, 255, 255, 255);
    }

    public void HideConnection()
    {
        _isConnected = false;
        _isShown = false;
        _sprite.color = new Color(255, 255, 255, 0);
        _light.color = new Color(255, 255, 255, 0);
    }

    /// <summary>
    /// Fades over 0.3 seconds only the parts that are currently on, so hidden segments stay hidden
    /// when the board is shown.
    /// </summary>
    public void TransitionTo(bool isShow)
    {
        if (_isConnected)
        {
            _light.DOFade(isShow ? 1 : 0, 0.3f);
        }
        if (_isShown)
        {
            _sprite.DOFade(isShow ? 1 : 0, 0.3f);
        }
    }

    public void SetDragLayer(bool isDragging)
    {
        _sprite.sortingOrder = isDragging ? _spriteDragLayer : _spriteBaseLayer;
        _light.sortingOrder = isDragging ? _lightDragLayer : _lightBaseLayer;
    }
}
