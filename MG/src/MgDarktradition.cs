/*
 * Runs a multi-scene colouring puzzle. Each object in the current scene shows one sprite variant,
 * and the state holds the variant index per object, with -1 meaning blank. Clicks cycle an
 * object's variant and save once the fade completes. When every object shows its WinVariantIndex,
 * the scene either ends the game or runs its StepsOnSceneWin actions. SetCurrentSceneIndex
 * switches scenes and clears the state for the new one.
 */
using DG.Tweening;
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MgDarktradition : MgManager
{
    private MgDarktraditionStateController _stateController;

    /// <summary>
    /// Scene indexes whose completion ends the whole minigame; other scenes run their win steps
    /// instead.
    /// </summary>
    [SerializeField]
    private List<int> _winScenesIndexes;
    [SerializeField]
    private List<MgDarktraditionScene> _scenes;

    [SerializeField]
    private AudioClip[] _clickImageAudios;

    private void Start()
    {
        StartGame(false);
        _stateController = new MgDarktraditionStateController();

        if (PlayerInfo.Instance.IsStoryMode)
        {
            if (SaverAdapter.HasKey(_mgName))
            {
                _stateController = JsonConvert.DeserializeObject<MgDarktraditionStateController>(SaverAdapter.GetString(_mgName, ""));
            }
            else
            {
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(CommonSounds.start_mmg);
                SetDefaultState();
                SaveState();
            }
        }
        else
        {
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(CommonSounds.start_mmg);
            SetDefaultState();
            SaveState();
        }

        LoadGame();
        CheckWin();
    }

    protected override void SetDefaultState()
    {
        // A fresh game starts at scene 0 with every object blank.
        _stateController.CurrentScene = 0;
        SetDefaultSceneState(0);
    }
    private void SetDefaultSceneState(int sceneIndex)
    {
        // State index i corresponds to Objects[i] of this scene.
        _stateController.State = new int[_scenes[sceneIndex].Objects.Length];
        for (int i = 0; i < _stateController.State.Length; i++)
        {
            _stateController.State[i] = -1;
        }
    }

    protected override void LoadGame()
    {
        // Only activates the current scene object; variants are applied without animation through
        // SetVariant.
        _scenes[_stateController.CurrentScene].SceneObject.SetActive(true);
        MgDarktraditionVariantController[] objects = _scenes[_stateController.CurrentScene].Objects;
        for (int i = 0; i < objects.Length; i++)
        {
            objects[i].SetVariant(_stateController.State[i]);
        }
    }
    protected override void SaveState()
    {
        if (PlayerInfo.Instance.IsStoryMode)
        {
            SaverAdapter.SetString(_mgName, JsonConvert.SerializeObject(_stateController));
            SaverAdapter.Save();
        }
    }
    public override void SkipMg()
    {
        LockController.Instance.Lock(this);

        // The state is written and saved before the animation, so an interrupted skip still loads
        // as solved.
        _stateController.State = new int[_scenes[_stateController.CurrentScene].Objects.Length];
        for (int i = 0; i < _stateController.State.Length; i++)
        {
            _stateController.State[i] = _scenes[_stateController.CurrentScene].Objects[i].WinVariantIndex;
        }

        SaveState();

        MgDarktraditionVariantController[] objects = _scenes[_stateController.CurrentScene].Objects;
        // Objects from index 1 change without a callback. Only object 0's callback unlocks and
        // runs CheckWin, so a scene needs at least one object.
        for (int i = 1; i < objects.Length; i++)
        {
            objects[i].ChangeImage(_stateController.State[i]);
        }

        objects[0].ChangeImage(_stateController.State[0], () =>
        {
            LockController.Instance.UnLock(this);
            CheckWin();
        });
    }
    public override void ResetMg()
    {
        LockController.Instance.Lock(this);
        SetDefaultSceneState(_stateController.CurrentScene);
        SaveState();
        MgDarktraditionVariantController[] objects = _scenes[_stateController.CurrentScene].Objects;
        for (int i = 1; i < objects.Length; i++)
        {
            objects[i].Reset();
        }

        objects[0].Reset(() => LockController.Instance.UnLock(this));
    }

    protected override void CheckWin()
    {
        for (int i = 0; i < _stateController.State.Length; i++)
        {
            if (_stateController.State[i] != _scenes[_stateController.CurrentScene].Objects[i].WinVariantIndex)
            {
                return;
            }
        }

        // Solved objects stop taking raycasts before either branch, so no click can change a
        // finished scene.
        foreach (var item in _scenes[_stateController.CurrentScene].Objects)
        {
            item.RemoveRaycast();
        }

        if (_winScenesIndexes.Contains(_stateController.CurrentScene))
        {
            Win();
            return;
        }

        LockController.Instance.Lock(this);
        // The lock stays held until Executor reports that the scene's win steps are complete.
        Executor.Execute(_scenes[_stateController.CurrentScene].StepsOnSceneWin, null, () =>
        {
            LockController.Instance.UnLock(this);
        });
    }    

    public void SetCurrentSceneIndex(int index)
    {
        _stateController.CurrentScene = index;
        // The new scene starts blank and is saved before LoadGame activates it.
        SetDefaultSceneState(_stateController.CurrentScene);
        SaveState();
        LoadGame();
    }

    protected override void Win()
    {
        EndGame();
    }

    public void OnVariantClick(MgDarktraditionVariantController clickedObj)
    {
        LockController.Instance.Lock(this);

        // Variants cycle with wrap-around: with 3 variants, state 2 goes to 0, and a blank -1 goes
        // to 0.
        int nextVariantIndex = _stateController.State[clickedObj.ObjID] + 1 == clickedObj.Variants.Length ? 0 : _stateController.State[clickedObj.ObjID] + 1;

        if (_clickImageAudios != null && _clickImageAudios.Length > 0)
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_clickImageAudios[Random.Range(0, _clickImageAudios.Length)], false);

        // The state is committed only after the image finishes changing, so the lock covers the
        // whole fade.
        clickedObj.ChangeImage(nextVariantIndex, () =>
        {
            _stateController.State[clickedObj.ObjID] = nextVariantIndex;
            SaveState();
            LockController.Instance.UnLock(this);
            CheckWin();
        });
    }

    public void OnCheckColorsClick()
    {
        LockController.Instance.Lock(this);
        StartCoroutine(ShowCorrectColors());
    }
    private IEnumerator ShowCorrectColors()
    {
        MgDarktraditionVariantController[] objects = _scenes[_stateController.CurrentScene].Objects;
        // Set by object 0's callback so the coroutine can continue after that fade.
        bool nextStep = false;
       
        for (int i = 1; i < objects.Length; i++)
        {
            objects[i].ChangeImage(objects[i].WinVariantIndex);
        }

        objects[0].ChangeImage(objects[0].WinVariantIndex, () =>
        {
            nextStep = true;
        });

        yield return new WaitWhile(() => { return !nextStep; });
        nextStep = false;
        // The correct variants stay visible for two seconds before the saved state is shown again.
        yield return new WaitForSeconds(2);

        for (int i = 1; i < objects.Length; i++)
        {
            // The stored state is not changed here; objects at -1 fade back to blank.
            objects[i].ChangeImage(_stateController.State[i]);
        }

        
        objects[0].ChangeImage(_stateController.State[0], () =>
        {
            nextStep = true;
        });
        yield return new WaitWhile(() => { return !nextStep; });


        LockController.Instance.UnLock(this);
    }
}
