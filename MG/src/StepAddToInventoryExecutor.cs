/*
 * Adds an item to the inventory and animates it flying there. The scene object stops blocking
 * raycasts, the item is added, and the step is marked done at once. A coroutine on Executor then
 * shrinks the scene object, spawns a flying icon where it stood, grows the icon, flies it toward
 * the slot with a sideways curve and a fade, and finally grows the slot. The inventory panel is
 * told an addition is in progress for the whole animation. The multi-item subclass reuses
 * TurnRaycastOff, Add and the sprite choice.
 */
using System.Collections;
using UnityEngine.UI;
using UnityEngine;

public class StepAddToInventoryExecutor : IStepExecutor
{
    public virtual void Execute(ActionStep toAdd)
    {
        if (toAdd.Obj != null && toAdd.InvObj != null)
        {
            // Stops the picked object from catching clicks while it shrinks away.
            TurnRaycastOff(toAdd.Obj);
            GameObject invObj = Inventory.Instance.AddItemToInventory(toAdd.InvObj);
            // The step is done before the animation starts, because the animation runs separately
            // on its own coroutine.
            toAdd.IsDone = true;
            Executor.Instance.StartCoroutine(Add(toAdd, invObj));
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(CommonSounds.get_inv_sfx);
        }
        else
        {
            Debug.LogWarning("<color=red>StepAddToInventoryExecutor:</color> provide get-object and inventory scriptable object");
        }
    }
    /// <summary>
    /// Only the CanvasGroup changes here. Colliders and graphics keep their state, unlike with
    /// SetInput.
    /// </summary>
    protected void TurnRaycastOff(GameObject obj)
    {
        CanvasGroup canvasGroup;
        if (obj.TryGetComponent<CanvasGroup>(out canvasGroup))
        {
            canvasGroup.blocksRaycasts = false;
        }
    }
    public void Load(ActionStep toExecute)
    {
        Debug.LogWarning("Tried to load unsupported step action! " + GetType());
    }

    /// <summary>
    /// Перелёт Icon вещи (получаемой на этом шаге) в инвентарь
    /// </summary>
    protected IEnumerator Add(ActionStep toAdd, GameObject invObject, int iconIndex = 0)
    {
        InterfaceController.Instance.Panels.Inventory.NotifyAboutAddingToInventory(true);
        //работа с объектом, который игрок собирается взять
        float speed = 4;
        // Saved first so the flying icon starts where the picked object stood before it was shrunk
        // and hidden.
        Vector2 currentObjPosition = toAdd.Obj.transform.position;
        // Scale shrinks at 6 units per second, so an object at scale one vanishes in about a sixth
        // of a second.
        yield return Executor.Instance.StartCoroutine(DownscaleObject(toAdd.Obj, speed * 1.5f));
        //создание flying prefab - визуал для анимации
        GameObject flyObject = Object.Instantiate(Inventory.Instance.FlyingObjectPrefab, InterfaceController.Instance.Panels.Inventory.transform, true);
        flyObject.transform.position = currentObjPosition;
        SetFlyingSprite(flyObject, toAdd.InvObj, iconIndex);
        yield return Executor.Instance.StartCoroutine(UpscaleObject(flyObject.transform, speed));
        yield return Executor.Instance.StartCoroutine(Fly(flyObject, invObject));
        Object.Destroy(flyObject);
        if (invObject != null)
        {
            // Grows the slot's parent at 4 units per second. If the parent is already at scale
            // one, it is simply set to one.
            yield return Executor.Instance.StartCoroutine(UpscaleObject(invObject.transform.parent, speed));
        }
        InterfaceController.Instance.Panels.Inventory.NotifyAboutAddingToInventory(false);
    }

    protected void SetFlyingSprite(GameObject flyObject, InventoryObjectData invData, int iconIndex)
    {
        Image image = flyObject.GetComponent<Image>();
        // DEFAULT uses the item sprite and COMPLEX always uses its first icon. Any other type is
        // treated as multi, and only multi uses iconIndex.
        if (invData.Type == INVENTORYITEMTYPE.DEFAULT)
        {
            image.sprite = (invData as DefaultInventoryObjectData).ItemSprite;
        }
        else if (invData.Type == INVENTORYITEMTYPE.COMPLEX)
        {
            image.sprite = (invData as DefaultComplexInventoryObjectData).Icons[0];
        }
        else
        {
            image.sprite = (invData as DefaultMultiInventoryObjectData).Icons[iconIndex];
        }
    }

    /// <summary>
    /// Анимация уменьшения размера вещи, которую подбирает игрок
    /// </summary>
    protected IEnumerator DownscaleObject(GameObject obj, float speed)
    {
        Vector3 scaleChange = new Vector3(speed, speed, 0);
        //пока размер вещи не достигнет 0 - уменьшаем её
        while (obj != null && (obj.transform.localScale.y > 0 || obj.transform.localScale.x > 0))
        {
            obj.transform.localScale -= scaleChange * Time.deltaTime;
            yield return null;
        }
        if (obj != null)
        {
            obj.SetActive(false);
        }
    }

    /// <summary>
    /// Анимация увеличения размера объекта обратно до своего изначального положения
    /// </summary>
    protected IEnumerator UpscaleObject(Transform objTransform, float speed)
    {
        Vector3 scaleChange = new Vector3(speed, speed, 0);

        // Both axes grow until each reaches one. The last frame can overshoot, so the scale is set
        // to exactly one afterwards.
        while (objTransform != null && (objTransform.localScale.y < 1 || objTransform.localScale.x < 1))
        {
            objTransform.localScale += scaleChange * Time.deltaTime;
            yield return null;
        }

        objTransform.localScale = Vector3.one;
    }

    /// <summary>
    /// Полет летящего объекта в слот инвентаря
    /// </summary>
    protected IEnumerator Fly(GameObject flyObject, GameObject invObject)
    {
        // With no slot there is nothing to fly to. Add then just destroys the icon.
        if (invObject == null)
        {
            yield break;
        }

        Transform leftButton = Inventory.Instance.LeftButton.transform;
        Transform rightButton = Inventory.Instance.RightButton.transform;
        AnimationCurve _xCurve = flyObject.GetComponent<FlyAnimationCurve>().XCurve;
        Transform objTransform = flyObject.transform;
        Vector2 currentObjPos = objTransform.position;
        Vector2 endPos = invObject.transform.position;
        Vector2 directPos = currentObjPos;
        Image flyimage = flyObject.GetComponent<Image>();

        int scaleAndAlphaOffset = 5;
        Vector3 scaleChange = new Vector3(scaleAndAlphaOffset, scaleAndAlphaOffset, 0);

        // The curve's sideways offset is mirrored: +1 when the icon starts right of the slot, -1
        // when it starts left of it.
        int direction = 1;

        if (currentObjPos.x < endPos.x)
        {
            direction *= -1;
        }

        //перемещаем объект из его текущих координат до координат слота инвентаря
        float speed = 650;

        float currentLerpTime = 0;
        // The straight-line travel time at 650 units per second. For example, 1300 units apart
        // gives 2 s, and t runs from 0 to 1 over that time to drive the curve.
        float lerpTime = Vector2.Distance(currentObjPos, endPos) / speed;
        while (invObject != null && !DragDropHelpMethods.AreVectorsEqual(directPos, endPos))
        {
            currentLerpTime += Time.deltaTime;

            if (currentLerpTime > lerpTime)
            {
                currentLerpTime = lerpTime;
            }

            float t = currentLerpTime / lerpTime;

            // The target is recomputed every frame so the icon follows a slot that moves. It is
            // clamped to a scroll button when the slot lies outside them.
            endPos = GetFlyDestination(invObject.transform, leftButton, rightButton);

            // directPos moves along a straight line. The curve offset is added only to the drawn
            // position, so arrival is judged without it.
            directPos = Vector2.MoveTowards(directPos, endPos, speed * Time.deltaTime);

            objTransform.position = new Vector2(directPos.x + _xCurve.Evaluate(t) * 100 * direction, directPos.y);

            // Within 100 units of the target, alpha drops by 5 per second and scale by 5 per
            // second, stopping once alpha is 0.2 or less.
            if (Vector2.Distance(objTransform.position, endPos) < 100 && flyimage.color.a > 0.2f)
            {
                Color color = flyimage.color;
                color.a -= scaleAndAlphaOffset * Time.deltaTime;
                flyimage.color = color;
                objTransform.localScale -= scaleChange * Time.deltaTime;
            }

            yield return null;
        }

        // The final snap is skipped if the slot was destroyed during the flight.
        if (invObject != null)
        {
            objTransform.position = invObject.transform.position;
        }
    }

    /// <summary>
    /// A slot beyond the right button's x, or before the left button's x, is replaced by that
    /// button's position. For example, a slot at x 900 with the right button at x 800 returns the
    /// right button's position.
    /// </summary>
    private static Vector2 GetFlyDestination(Transform invObjectTransform, Transform leftButton, Transform rightButton)
    {
        Vector2 endPos = invObjectTransform.position;

        if (endPos.x > rightButton.position.x)
        {
            endPos = rightButton.position;
        }
        else if (endPos.x < leftButton.position.x)
        {
            endPos = leftButton.position;
        }

        return endPos;
    }
}
