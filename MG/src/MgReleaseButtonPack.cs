/*
 * Groups the left and right buttons for one board row.
 */
using UnityEngine;
using UnityEngine.UI;

public class MgReleaseButtonPack : MonoBehaviour
{
    [SerializeField] Button _leftButton;
    [SerializeField] Button _rightButton;

    public Button LeftButton { get => _leftButton; }
    public Button RightButton { get => _rightButton; }
}
