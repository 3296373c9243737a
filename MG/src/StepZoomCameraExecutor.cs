/*
 * Pans and zooms the orthographic camera with a DOTween sequence, reading the target orthographic
 * size from the z of PositionVector. Moving anywhere other than the base view blocks tutorials,
 * and plays a zoom-in sound if the camera starts from the default view. Returning to the base view
 * plays a zoom-out sound and unblocks tutorials once the tween ends. The lock is held from the
 * start of the tween until it completes.
 */
using DG.Tweening;
using UnityEngine;

public class StepZoomCameraExecutor : IStepExecutor
{
    /// <summary>
    /// The base view: x 0, y 0, and an orthographic size of 384 carried in z.
    /// </summary>
    private Vector3 basePosition = new Vector3(0, 0, 384);

    public void Execute(ActionStep toMove)
    {
        // Float1 is the pan duration and Float2 the zoom duration.
        CameraMove(toMove.PositionVector, toMove.Float1, toMove.Float2, toMove);
    }

    public void Load(ActionStep toExecute)
    {
        Debug.LogWarning("Tried to load unsupported step action! " + GetType());
    }

    private void CameraMove(Vector3 position, float moveDuration, float zoomDuration, ActionStep toMove)
    {
        Camera cam = StaticInstance<CameraController>.Instance.Camera;

        if (cam == null)
        {
            Debug.LogWarning(
                "Main Camera Missing: There is no camera in the scene or no camera is set as main.");
            // Returns before taking the lock, so the step stays pending.
            return;
        }

        if (position != basePosition)
        {
            // The zoom-in sound plays only when the camera sits at the default view of x 0, y 0
            // and size 384.
            if (cam.transform.position.x == 0 && cam.transform.position.y == 0 &&
                cam.orthographicSize == 384)
            {
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(CommonSounds.zoom_in);
            }

            InterfaceController.Instance.Tutorials.BlockTutorials(true);
        }
        else
        {
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(CommonSounds.zoom_out);
        }

        // For example, PositionVector (100, 50, 200) zooms to size 200 and pans to x 100, y 50,
        // keeping the camera's own z.
        float size = position.z;
        position.z = cam.transform.position.z;
        LockController.Instance.Lock(this);

        var seq = DOTween.Sequence();
        seq.Append(cam.DOOrthoSize(size, zoomDuration).SetEase(Ease.InOutSine));
        // Inserting at time 0 runs the pan alongside the zoom, so the sequence lasts as long as
        // the longer of the two durations.
        seq.Insert(0, cam.transform.DOMove(position, moveDuration).SetEase(Ease.InOutSine));
        seq.OnComplete(() => EndAction(toMove));

    }

    /// <summary>
    /// Unblocks tutorials only when this step targeted the base view, matching the block set in
    /// CameraMove.
    /// </summary>
    private void EndAction(ActionStep toMove)
    {
        toMove.IsDone = true;
        LockController.Instance.UnLock(this);

        if (toMove.PositionVector == basePosition)
        {
            InterfaceController.Instance.Tutorials.BlockTutorials(false);
        }
    }
}
