/*
 * Heart piece whose only behavior is showing or hiding its highlight image.
 */
using UnityEngine;
using UnityEngine.UI;

public class MmgTerribleToysHeart : MonoBehaviour
{
    [SerializeField] private Image _highlightImage;
    public void HighlightImage(bool state)
    {
        _highlightImage.gameObject.SetActive(state);
    }
}
