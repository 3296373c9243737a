/*
 * Pauses the game and shows a pause window when the application loses focus, except in the editor
 * or while BotController is active. On regaining focus it lifts the pause only if the game was not
 * paused before focus was lost, and hides the window one frame later. Awake keeps the parent
 * object across scene loads.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class PauseWindow : MonoBehaviour
{
    [SerializeField] private Image _pauseMenuWindow;

    private bool isAlreadyPaused;

    private void Awake()
    {
        DontDestroyOnLoad(transform.parent.gameObject);
    }

    private void OnApplicationFocus(bool hasFocus)
    {
        if (Application.isEditor || BotController.IsActive)
        {
            return;
        }
        if (hasFocus)
        {
            if (!isAlreadyPaused)
            {
                TimeManager.Pause = false;
            }
        }
        else
        {
            // Remembers a pause that already existed before focus was lost, so regaining focus
            // does not lift it.
            if (TimeManager.Pause)
            {
                isAlreadyPaused = true;
            }
            else
            {
                isAlreadyPaused = false;
                TimeManager.Pause = true;
            }
        }
        if (hasFocus)
        {
            StartCoroutine(WaitOneFrameAndUnpause());
        }
        else
        {
            _pauseMenuWindow.gameObject.SetActive(true);
        }
    }

    private IEnumerator WaitOneFrameAndUnpause()   //Delayed unpause to prevent clicking through pause menu on game focus
    {
        yield return null;
        _pauseMenuWindow.gameObject.SetActive(false);
    }
}
