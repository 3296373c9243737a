/*
 * Defines the shared base for area controllers, which replay saved events when an area loads and
 * expose its active objects and hint targets. LoadArea raises the loading flag and hands off to
 * the subclass's LoadAreaSpecific, whose completion callback clears it. LoadEvents asks PlayerInfo
 * which events are done and calls Load on every ISelfLoadingEvent component of those events. The
 * two note filters let subclasses drop notes that SmallUniversalNoteController does not want
 * tracked.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Notes;

public abstract class AreaController : MonoBehaviour
{
    [NonSerialized] protected bool _isLoading = true;

    protected string _areaName;

    public string AreaName => _areaName;

    public bool IsLoading => _isLoading;

    /// <summary>
    /// Any object without a SmallUniversalNoteController counts as removable, so callers check the
    /// "Note" tag first to limit this to notes.
    /// </summary>
    protected bool ShouldNoteBeRemovedFromAreaEvents(GameObject note)
    {
        return !note.TryGetComponent(out SmallUniversalNoteController smallNoteController) || !smallNoteController.MustBeAddedToLocationController();
    }

    /// <summary>
    /// Unlike the GameObject overload, a hintable that is not a SmallUniversalNoteController is
    /// kept, so plain hintables are never dropped.
    /// </summary>
    protected bool ShouldNoteBeRemovedFromAreaEvents(IHintable note)
    {
        return note is SmallUniversalNoteController smallNoteController && !smallNoteController.MustBeAddedToLocationController();
    }

    protected void LoadArea()
    {
        _isLoading = true;

        // The flag goes back to false only when the subclass invokes the callback, which may
        // happen later for asynchronous loads.
        LoadAreaSpecific(() => _isLoading = false);
    }

    protected abstract void LoadAreaSpecific(Action onComplete = null);

    protected void LoadEvents(List<GameObject> loadingEvents, string areaName)
    {
        foreach (var eventGO in loadingEvents)
        {
            // Events the player has not finished are skipped entirely, so their objects keep their
            // scene state.
            if (PlayerInfo.Instance.IsEventDone(areaName, eventGO.name))
            {
                //Находим и грузим объекты
                var loads = eventGO.GetComponents<ISelfLoadingEvent>();
                if (loads != null && loads.Length > 0)
                {
                    foreach (var load in loads)
                    {
                        load.Load();
                    }
                    Log.Info(Log.LogType.Developer, "Load " + eventGO.name, gameObject);
                }
                else
                {
                    // A finished event with no ISelfLoadingEvent component is only logged, so its
                    // saved state is not restored.
                    Log.Info(Log.LogType.TechDesign, "Load " + eventGO.name + ": doesn't implement ISelfLoadingInterface", gameObject);
                }
            }
        }

        _isLoading = false;
    }

    public abstract List<GameObject> GetAllActiveObjects();

    public abstract List<IHintable> GetIHintables();
}
