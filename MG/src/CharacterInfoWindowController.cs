using TMPro;
using UnityEngine;

/// <summary>
/// The character info window: each time it opens it asks CharactersInfoController to fill in the
/// current character's name, traits and relationships.
/// </summary>
public class CharacterInfoWindowController : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI _characterName;
    [SerializeField] private Transform _traits;
    [SerializeField] private Transform _relationships;
    [SerializeField] private float _traitSliderStep;

    private CharactersInfoController _controller;

    public void Init(CharactersInfoController controller)
    {
        _controller = controller;
    }

    private void OnEnable()
    {
        if (_controller != null)
        {
            _controller.SetTextInWindow(_characterName, _traits, _relationships, _traitSliderStep);
        }
    }
}
