/*
 * Exposes an input field through a property with a private setter. It also holds a private method
 * that writes a name into this object's TextMeshProUGUI, putting "Player" in place of an empty
 * name.
 */
using TMPro;
using UnityEngine;

public class ChangeNameView : MonoBehaviour
{
    [SerializeField]
    private TMP_InputField userInput;

    public TMP_InputField UserInput
    {
        get { return userInput; }
        private set { userInput = value; }
    }

    #region  Unity methods
    void Awake()
    {
    }
    #endregion

    #region Методы
    void OnDestroy()
    {
    }

    void ChangeName(string newName)
    {
        if (newName.Length < 1)
        {
            newName = "Player";
        }
        gameObject.GetComponent<TextMeshProUGUI>().text = newName;
    }
    #endregion

}
