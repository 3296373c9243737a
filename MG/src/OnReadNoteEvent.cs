/*
 * Drives a readable note: ExecuteActionSteps runs its steps only while the note is not done, and
 * ReplaceSmallNote hides this object and shows a replacement. Load performs that swap at full
 * alpha before replaying the steps through Executor.Load.
 */
using UnityEngine;
using UnityEngine.UI;

public class OnReadNoteEvent : ActionList
{
    [SerializeField]
    private GameObject _replaceSmallNoteAfterFirstRead;

    protected Image _image;

    public GameObject ReplaceSmallNoteAfterFirstRead => _replaceSmallNoteAfterFirstRead;

    public void ExecuteActionSteps()
    {
        if (!IsDone())
            Executor.Execute(ActionSteps, gameObject);
    }

    /// <summary>
    /// Alpha feeds a 0..1 color channel, so 1 is opaque and 0 is transparent; the replacement's
    /// Image gets raycasts turned on in either case. Without a replacement, nothing changes and
    /// this object stays active.
    /// </summary>
    public void ReplaceSmallNote(int alpha = 1)
    {
        if (_replaceSmallNoteAfterFirstRead != null)
        {
            Image imageSmall = _replaceSmallNoteAfterFirstRead.GetComponent<Image>();

            if (imageSmall != null)
            {
                imageSmall.color = new Color(1, 1, 1, alpha);
                imageSmall.raycastTarget = true;
            }

            foreach (var image in _replaceSmallNoteAfterFirstRead.GetComponentsInChildren<SpriteRenderer>())
            {
                var c = image.color;
                c.a = alpha;
                image.color = c;
            }

            gameObject.SetActive(false);
            _replaceSmallNoteAfterFirstRead.SetActive(true);
        }
    }

    public bool IsInputActive()
    {
        if (gameObject.activeSelf)
        {
            var image = GetComponent<Image>();

            if (image != null)
                return image.raycastTarget;

            return false;
        }

        return false;
    }

    public override void Load()
    {
        ReplaceSmallNote(1);
        Executor.Load(ActionSteps, gameObject);
    }

    public override bool IsHintable()
    {
        if (!_isHintableInited)
        {
            _isHintableInited = true;
            // The Image is cached on the first call and read below, so the note needs an Image
            // component.
            _image = gameObject.GetComponent<Image>();
            _hintableRoot = GetComponentInParent<ZoneControllerBase>(true);
            _hintableRootName = _hintableRoot == null ? GetName() : _hintableRoot.gameObject.name;
        }

        // When the enclosing zone, or the note itself when there is none, is active, the result
        // depends on the note alone. An inactive ZZ gate or a missing zone item rules it out.
        if ((_hintableRoot != null && _hintableRoot.gameObject.activeInHierarchy) ||
            (_hintableRoot == null && gameObject.activeInHierarchy))
        {
            return (gameObject.activeSelf && _image.raycastTarget && !PlayerInfo.Instance.IsEventDone(gameObject));
        }

        if (_hintableRoot is ZZController { Gate: { activeInHierarchy: false } } ||
            (_hintableRoot is InvZoneController && Inventory.Instance.FindObjectInInventory(_hintableRootName) == null))
        {
            return false;
        }

        return (gameObject.activeSelf && _image.raycastTarget && !PlayerInfo.Instance.IsEventDone(gameObject));
    }
}
