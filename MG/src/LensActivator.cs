/*
 * Waits for any location load to finish, then raises one of two static events by its type. The
 * magic type sends a magic value with a back prefab, and the interactive type sends an interactive
 * lens. Then it switches itself off. Each enable raises the event again.
 */
using System.Collections;
using UnityEngine;

public class LensActivator : MonoBehaviour
{
    [SerializeField] private LensEventType _type;
    [SerializeField, Range(-18, 18)] private int _magicValue;
    [SerializeField] private GameObject _backPrefab;
    [SerializeField] private InteractiveLens _interactive;

    private Coroutine _waitRoutine;
    private string _saveKey;

    public static event System.Action<GameObject, int, GameObject> MagicValueChange;
    public static event System.Action<GameObject, InteractiveLens> InteractiveStart;

    private void OnEnable()
    {
        _waitRoutine = StartCoroutine(WaitForLoadRoutine());
    }

    private void OnDisable()
    {
        if (_waitRoutine != null)
        {
            StopCoroutine(_waitRoutine);
        }
    }

    private IEnumerator WaitForLoadRoutine()
    {
        // Only waits when a location is loading at enable time; otherwise the event fires at once,
        // inside OnEnable.
        if (LocationController.Current != null && LocationController.Current.IsLoading)
        {
            yield return new WaitWhile(() => LocationController.Current == null);
            yield return new WaitWhile(() => LocationController.Current.IsLoading);
        }

        if (_type == LensEventType.magic)
        {
            MagicValueChange?.Invoke(gameObject, _magicValue, _backPrefab);
        }
        else if (_type == LensEventType.interactive)
        {
            InteractiveStart?.Invoke(_interactive.gameObject, _interactive);
        }

        gameObject.SetActive(false);
    }
}
