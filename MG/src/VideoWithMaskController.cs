/*
 * At Start, sizes the UI element to the main clip and creates two child VideoPlayers. One renders
 * the main clip and the other the mask clip, each into its own render texture. A material built
 * from the EG/VideoWithMaskShader shader receives both textures as _MainTex and _MaskTex and
 * replaces the Image's material. The object therefore needs a RectTransform and an Image.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class VideoWithMaskController : MonoBehaviour
{
    public VideoClip MainVideo;
    public VideoClip MaskVideo;
    
    private RenderTexture _mainRenderTexture;
    private RenderTexture _maskRenderTexture;
    

    private void Start()
    {
        GetComponent<RectTransform>().sizeDelta = new Vector2(MainVideo.width, MainVideo.height);
        _mainRenderTexture = new RenderTexture((int) MainVideo.width, (int) MainVideo.height, 1);
        _maskRenderTexture = new RenderTexture((int) MaskVideo.width, (int) MaskVideo.height, 1);

        // No Play call is made here, so playback depends on VideoPlayer's default playOnAwake.
        GameObject videoPlayerGameObject = new GameObject("MainVideoPlayer");
        videoPlayerGameObject.transform.parent = transform;
        VideoPlayer mainVideoPlayer = videoPlayerGameObject.AddComponent<VideoPlayer>();
        mainVideoPlayer.source = VideoSource.VideoClip;
        mainVideoPlayer.clip = MainVideo;
        mainVideoPlayer.renderMode = VideoRenderMode.RenderTexture;
        mainVideoPlayer.targetTexture = _mainRenderTexture;


        GameObject maskPlayerGameObject = new GameObject("MaskVideoPlayer");
        maskPlayerGameObject.transform.parent = transform;
        VideoPlayer maskVideoPlayer = maskPlayerGameObject.AddComponent<VideoPlayer>();
        maskVideoPlayer.source = VideoSource.VideoClip;
        maskVideoPlayer.clip = MaskVideo;
        maskVideoPlayer.renderMode = VideoRenderMode.RenderTexture;
        maskVideoPlayer.targetTexture = _maskRenderTexture;


        Material material = new Material(Shader.Find("EG/VideoWithMaskShader"));
        material.SetTexture("_MainTex", _mainRenderTexture);
        material.SetTexture("_MaskTex", _maskRenderTexture);

        GetComponent<Image>().material = material;
    }
}
