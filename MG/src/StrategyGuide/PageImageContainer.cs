/*
 * Creates thumbnail ImageControllers from a prefab as children of this transform. Each is wired to
 * its sprite, backdrop and shared zoom view, then recorded in the serialized list.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

namespace StrategyGuide
{
    public class PageImageContainer : MonoBehaviour
    {
        [SerializeField] private ImageController _imagePrefab;
        [SerializeField] private List<ImageController> _setImageControllers;
        public void CreateImage(Sprite sprite, GameObject backScreen, BigImage zoomImage)
        {
            // Spawned at the container's own position with no rotation.
            ImageController controller = Object.Instantiate(_imagePrefab, transform.position, Quaternion.identity, transform);
            controller.SetImage.sprite = sprite;
            controller.BackScreen = backScreen;
            _setImageControllers.Add(controller);
            controller.SetBigImage = zoomImage;
        }
    }
}
