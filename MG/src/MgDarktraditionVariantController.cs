/*
 * Shows one sprite variant on a UI Image and animates changes with DOTween alpha fades, calling an
 * optional callback when a fade finishes. Index -1 means no sprite and a transparent image.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class MgDarktraditionVariantController : MonoBehaviour
{
    [SerializeField]
    private int _sceneID;
    public int SceneID
    {
        get => _sceneID;
        private set => _sceneID = value;
    }
    [SerializeField]
    private int _objID;
    public int ObjID
    {
        get => _objID;
        private set => _objID = value;
    }
    [SerializeField]
    private Sprite[] _variants;
    public Sprite[] Variants
    {
        get => _variants;
        private set => _variants = value;
    }
    [SerializeField]
    private int _winVariantIndex;
    public int WinVariantIndex
    {
        get => _winVariantIndex;
        private set => _winVariantIndex = value;
    }

    private Image _image;
    /// <summary>
    /// Length of each fade in seconds; changing a visible image fades out and then in, about 0.6
    /// seconds in all.
    /// </summary>
    private const float FADE_DURATION = 0.3f;

    #region #=========#UNIQUE_METHODS#=========#

    private void Awake()
    {
        _image = GetComponent<Image>();
    }

    #endregion

    #region #=========#CUSTOM_METHODS#=========#

    public void SetVariant(int variantIndex, bool isTweening = false)
    {
        _image.sprite = variantIndex == -1 ? null : _variants[variantIndex];
        // While tweening, the colour is left to the running fade instead of being forced to 0 or
        // 1.
        if(!isTweening)
        {
            _image.color = new Color(1f, 1f, 1f, variantIndex == -1 ? 0 : 1);
        }
    }

    public void ChangeImage(int variantIndex, System.Action callback = null)
    {
        // An invisible image going to a real variant skips the fade-out and only fades up.
        if(_image.color.a == 0 && variantIndex != -1)
        {
            FadeUp(variantIndex, callback);
            return;
        }       

        _image.DOFade(0, FADE_DURATION).OnComplete(() => 
        {
            // After fading out, a real variant fades back up, while -1 leaves the image
            // transparent with no sprite.
            if (variantIndex != -1)
            {
                FadeUp(variantIndex, callback);
                return;
            }
            
            SetVariant(variantIndex, true);
            callback?.Invoke();
        });
    }
    private void FadeUp(int variantIndex, System.Action callback = null)
    {
        SetVariant(variantIndex, true);
        _image.DOFade(1f, FADE_DURATION).OnComplete(() => callback?.Invoke());
    }
    

    public void Reset(System.Action callback = null)
    {
        // Fades out, then clears the sprite, leaving the image in the blank -1 look.
        _image.DOFade(0, FADE_DURATION).OnComplete(() =>
        {
            SetVariant(-1, true);
            callback?.Invoke();
        });
    }

    public void RemoveRaycast()
    {
        // Stops the image from receiving pointer clicks.
        _image.raycastTarget = false;
    }

    #endregion
}
