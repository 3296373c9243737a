/*
 * On Awake, creates a render texture sized to the assigned clip's pixel width and height, with no
 * depth buffer. That texture routes the video player's output into the raw image.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace InventoryVideo
{
    public class GetEventVideoController : MonoBehaviour
    {
        [SerializeField] private VideoPlayer _videoPlayer;
        [SerializeField] private RawImage _videoOutputImage;

        private void Awake()
        {
            RenderTexture texture = new RenderTexture((int)_videoPlayer.clip.width, (int)_videoPlayer.clip.height, 0);
            _videoPlayer.targetTexture = texture;
            _videoOutputImage.texture = texture;
        }
    }
}
