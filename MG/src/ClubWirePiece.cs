/*
 * A wire piece that knows which pieces belong beside it and can replay a spark effect on its left
 * or right side when the manager finds a correct neighbour.
 */
using UnityEngine;

public class ClubWirePiece : MonoBehaviour
{
    [SerializeField]
    private ClubWirePiece _correctToTheLeft;

    [SerializeField]
    private ClubWirePiece _correctToTheRight;

    [SerializeField]
    private GameObject _leftSparkEffect;

    [SerializeField]
    private GameObject _rightSparkEffect;

    public ClubWirePiece CorrectToTheLeft
    {
        get => _correctToTheLeft;
        set => _correctToTheLeft = value;
    }

    public ClubWirePiece CorrectToTheRight
    {
        get => _correctToTheRight;
        set => _correctToTheRight = value;
    }

    public void LeftSpark()
    {
        SetSpark(_leftSparkEffect);
    }

    public void RightSpark()
    {
        SetSpark(_rightSparkEffect);
    }

    private void SetSpark(GameObject spark)
    {
        if (spark == null)
            return;
        // Turning the effect off first makes it restart even when it is already active.
        spark.SetActive(false);
        spark.SetActive(true);
    }
}
