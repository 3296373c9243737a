using System.Collections;
using UnityEngine;

public class HOPanelController : UIController
{
    [SerializeField] private GameObject _root;
    
    private int _hiddenPosition = -200;

    public GameObject Root => _root;

    protected override IEnumerator Show(bool state, System.Action onComplete = null)
    {
        LockController.Instance.Lock(this);
        
        // 0 is the visible spot and -200 hides the panel below the screen edge.
        var targetPosition = state ? 0 : _hiddenPosition;

        yield return StartCoroutine(MovePanelOnYAxis(targetPosition));
        
        // Deactivated only after the slide ends, so the panel is visible while it moves.
        gameObject.SetActive(state);

        LockController.Instance.UnLock(this);
        onComplete?.Invoke();
    }

    public void HideImmediately()
    {
        // Moves the panel without deactivating it or stopping a running slide.
        transform.localPosition = new Vector3(0, _hiddenPosition, 0);
    }

    /// Killing tweens and stopping the coroutines on destroy is important
    /// to prevent some rare bugs associated with the parallel inventory tweens.
    private void OnDestroy()
    {
        StopAllCoroutines();
        KillPanelTween();
    }
}
