/*
 * Turns pointer input on a GameObject on or off. It toggles every Collider2D on it, the
 * CanvasGroup's raycast blocking, and the raycast target of its Image, or of its EmptyGraphic when
 * it has no Image.
 */
using UnityEngine;
using UnityEngine.UI;

public static class SetInputStepMethods
{
    public static void SetInput(this GameObject obj, bool isOn)
    {
        Collider2D[] colliders = obj.GetComponents<Collider2D>();
        // Every 2D collider on the object is switched, not just the first one found.
        foreach (var col in colliders)
        {
            col.enabled = isOn;
        }

        CanvasGroup canvasGroup;
        if (obj.TryGetComponent<CanvasGroup>(out canvasGroup))
        {
            canvasGroup.blocksRaycasts = isOn;
        }

        Image image;
        if (obj.TryGetComponent<Image>(out image))
        {
            image.raycastTarget = isOn;
        }
        else
        {
            EmptyGraphic emptyGraphic;
            if (obj.TryGetComponent<EmptyGraphic>(out emptyGraphic))
            {
                emptyGraphic.raycastTarget = isOn;
            }
        }

        GetEventParticles particles;
        if (obj.TryGetComponent<GetEventParticles>(out particles))
        {
            // Refreshes the particles only after all the input switches above have been set.
            particles.UpdateState();
        }
    }
}
