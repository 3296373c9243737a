/*
 * Shows or hides the _add object on selection and exposes curAngle and curPos.
 */
using UnityEngine;

public class MgPursuitPuzzle : MonoBehaviour
{
    [SerializeField] GameObject _add;
    public int curAngle = 0;
    public int curPos = 0;

    public void SelectPuzzle(bool value)
    {
        _add.SetActive(value);
    }
}
