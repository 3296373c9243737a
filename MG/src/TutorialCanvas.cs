/*
 * Decides which tutorial prefabs from the container to request and tracks which have been read.
 * The skip flags and the read set are saved through SaverAdapter under the standard level mode,
 * and Init loads them. CheckForTutorial turns a screen name into "ShowTutorial" requests, one per
 * unread prefab, but only in story mode. IsTutorialRead and MarkAsRead share the _seenTutorials
 * bitmask, where each tutorial's bit comes from its position in Container.Data. TutorialController
 * calls MarkAsRead, SkipAll and OnlySpecial, and reads Handlers to resolve its targets.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using DG.Tweening;


using UnityEngine;
using Object = UnityEngine.Object;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using UnityEngine.EventSystems;


public class TutorialCanvas : MonoBehaviour
{
    [SerializeField] private TutorialContainer _container;
    [SerializeReference, SerializeReferenceButton] public List<TutorialHandler> _handlers = new ();

    public TutorialContainer Container { get => _container; private set => _container = value; }

    public List<TutorialHandler> Handlers => _handlers;
        
    private int _seenTutorials;
    private bool _isDefaultTutorialsSkipped;
    private bool _isTutorialsSkipped;
    private bool _isTutorialBlocked;
    private PlayerInfo.LevelMode _levelForSave = PlayerInfo.LevelMode.standart;
    #region ToWorkWithSaver
    public void Init()
    {
        // Each value is loaded only when its key exists, so on a fresh save the fields keep their
        // defaults of false and zero.
        if (SaverAdapter.HasKey("IsDefaultTutorialsSkipped", _levelForSave)) _isDefaultTutorialsSkipped = SaverAdapter.GetBool("IsDefaultTutorialsSkipped", false, _levelForSave);
        if (SaverAdapter.HasKey("IsTutorialsSkipped", _levelForSave)) _isTutorialsSkipped = SaverAdapter.GetBool("IsTutorialsSkipped", false, _levelForSave);
        if (SaverAdapter.HasKey("SeenTutorials", _levelForSave)) _seenTutorials = SaverAdapter.GetInt("SeenTutorials", default, _levelForSave);
    }
    #endregion

    /// <summary>
    /// The name prefix picks the group; for example "hoKitchen" yields the HO requests. Outside
    /// story mode, or for any other name, the list is empty.
    /// </summary>
    public List<UIRequest> CheckForTutorial(string name)
    {
        if (PlayerInfo.Instance.IsStoryMode)
        {
            if (name.StartsWith("ho"))
            {
                return ShowHoTutorials(name);
            }
            if (name.StartsWith("mg"))
            {
                return ShowMgTutorials();
            }
            if (name == "Achievement")
            {
                return ShowAchievemtntTutorial();
            }
        }

        return new ();
    }

    public void SkipAll()
    {
        // Saved at once so that the choice survives a restart.
        _isTutorialsSkipped = true;
        SaverAdapter.SetBool("IsTutorialsSkipped", _isTutorialsSkipped, _levelForSave);
        SaverAdapter.Save();
    }

    public void OnlySpecial()
    {
        _isDefaultTutorialsSkipped = true;
        SaverAdapter.SetBool("IsDefaultTutorialsSkipped", _isDefaultTutorialsSkipped, _levelForSave);
        SaverAdapter.Save();
    }

    public void BlockTutorials(bool state)
    {
        _isTutorialBlocked = state;
    }

    public bool IsTutorialRead(string tutorialName)
    {
        // Uses the first container entry whose name starts with the given text.
        var tutorial = _container.Data.Find((x) => x.name.StartsWith(tutorialName));
        return IsTutorialRead(tutorial);
    }

    public bool IsTutorialRead(GameObject tutorial)
    {
        var controller = tutorial.GetComponent<TutorialController>();

        if (controller == null)
        {
            Debug.LogWarning($"{tutorial.name} has no TutorialController component");
            return false;
        }

        // Blocking reports every tutorial as read without recording anything, so nothing shows
        // while blocked and the saved state is left untouched.
        if (_isTutorialBlocked) return true;

        // The skip flags also record the tutorial as read. Skipping default tutorials spares those
        // marked IsSpecial, while SkipAll covers all of them.
        if ((!controller.IsSpecial && _isDefaultTutorialsSkipped) || _isTutorialsSkipped)
        {
            MarkAsRead(controller);
            return true;
        }

        // The bit comes from the first container entry whose name is a prefix of the object's
        // name, so an instance with an added suffix such as Unity's "(Clone)" still maps to its
        // entry.
        return _seenTutorials.Contains(Bits.GetBit(_container.Data.FindIndex((x) => tutorial.name.StartsWith(x.name))));
    }

    public void MarkAsRead(TutorialController tutorial)
    {
        // Uses the same prefix lookup as IsTutorialRead, so both agree on which bit a tutorial
        // owns. The updated mask is saved immediately.
        _seenTutorials = _seenTutorials.Add(Bits.GetBit(_container.Data.FindIndex((x) => tutorial.name.StartsWith(x.name))));

        SaverAdapter.SetInt("SeenTutorials", _seenTutorials, _levelForSave);
        SaverAdapter.Save();
    }

    private List<UIRequest> ShowActiveComplexInvemtoryTutorial(string name)
    {
        var list = new List<UIRequest>();

        var t1 = _container.Data.Find(x => x.name.StartsWith("ActiveComplexInventoryTutorial"));
        if (!IsTutorialRead(t1))
        {
            list.Add(new UIRequestGO("ShowTutorial", t1));
        }
        return list;
    }

    /// <summary>
    /// Finds HO tutors for interface
    /// </summary>
    private List<UIRequest> ShowHoTutorials(string panelName)
    {
        var list = new List<UIRequest>();

        // Tutorials are checked in a fixed order, so the requests come out in that order, with the
        // task list before the hint.
        var t1 = _container.Data.Find(x => x.name.StartsWith("HOTaskListTutorial"));
        if (!IsTutorialRead(t1))
        {
            list.Add(new UIRequestGO("ShowTutorial", t1));
        }

        var t2 = _container.Data.Find(x => x.name.StartsWith("HOhintTutorial"));
        if (!IsTutorialRead(t2))
        {
            list.Add(new UIRequestGO("ShowTutorial", t2));
        }
        return list;
    }

    /// <summary>
    /// Finds MG tutors for interface
    /// </summary>
    private List<UIRequest> ShowMgTutorials()
    {
        var list = new List<UIRequest>();
        var t1 = Container.Data.Find(x => x.name.StartsWith("MGinfoTutorial"));
        if (!IsTutorialRead(t1))
        {
            list.Add(new UIRequestGO("ShowTutorial", t1));
        }
        var t2 = Container.Data.Find(x => x.name.StartsWith("MGSkipResetTutorial"));
        if (!IsTutorialRead(t2))
        {
            list.Add(new UIRequestGO("ShowTutorial", t2));
        }
        return list;
    }

    private List<UIRequest> ShowAchievemtntTutorial()
    {
        var list = new List<UIRequest>();

        var t1 = _container.Data.Find(x => x.name.StartsWith("AchievementsTutorial"));
        if (!IsTutorialRead(t1))
        {
            list.Add(new UIRequestGO("ShowTutorial", t1));
        }

        return list;
    }
}
