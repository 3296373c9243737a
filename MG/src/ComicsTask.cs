/*
 * Per-frame settings read by ComicsController, plus the position and CanvasGroup alpha captured in
 * Start, which the controller restores after playback. The default time of -1 means the frame
 * waits for a click.
 */
using UnityEngine;

public class ComicsTask : MonoBehaviour
{
    [SerializeField] private ComicsTaskType _type;
    [SerializeField] private float _time = -1f;
    [SerializeField] private string _subKey;
    [SerializeField] private AudioClip _sound;
    
    private Vector3 _startPosition;
    private float _startAlpha;
    
    public ComicsTaskType Type => _type;
    public float Time => _time;
    public string SubKey => _subKey;
    public AudioClip Sound => _sound;
    
    public Vector3 StartPosition => _startPosition;
    public float StartAlpha => _startAlpha;

    private void Start()
    {
        _startPosition = transform.position;
        
        var cg = GetComponent<CanvasGroup>();
        
        // Without a CanvasGroup StartAlpha stays 0, and the controller skips restoring alpha for
        // that frame.
        if (cg != null)
        {
            _startAlpha = cg.alpha;
        }
    }
}
