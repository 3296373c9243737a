/*
 * Shows a video in place of an inventory item's image. Awake links the player to a raw image
 * through a 100×100 render texture. PlayVideo hides the item's Image, moves the raw image under
 * the item and assigns the clip.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace InventoryVideo
{
    public class InventoryVideoController : MonoBehaviour
    {
        [SerializeField] private VideoPlayer _videoPlayer;
        [SerializeField] private RawImage _videoOutputImage;

        private void Awake()
        {
            RenderTexture texture = new RenderTexture(100, 100, 0);
            _videoPlayer.targetTexture = texture;
            _videoOutputImage.texture = texture;
        }

        public void PlayVideo(GameObject invObject, VideoClip clip)
        {
            invObject.GetComponent<Image>().enabled = false;
            // Passing false keeps the raw image's local position and scale relative to the new
            // parent.
            _videoOutputImage.transform.SetParent(invObject.transform, false);
            _videoPlayer.clip = clip;
        }
    }
}
