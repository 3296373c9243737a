/*
 * On enable it hooks the OK button to quit the application and, when the interface controller
 * exists, calls HideBbt and hides the interface.
 */
using UnityEngine;
using UnityEngine.UI;

public class OutroController : MonoBehaviour
{
    [SerializeField] private Button _buttonOk;

    public void OnEnable()
    {
        _buttonOk.onClick.AddListener(QuitGame);
        if (InterfaceController.Instance != null)
        {
            InterfaceController.Instance.HideBbt();
            InterfaceController.Instance.SetInterfaceVisibleRequest(false);
        }
    }

    public void QuitGame()
    {
        Application.Quit();
    }
}
