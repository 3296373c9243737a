/*
 * Tracks results for MG and HO scenes and grants achievements from them, telling the two kinds
 * apart by an "ho" name prefix and showing each new achievement through InterfaceController. Scene
 * results arrive in two phases. First, CheckHintSkipAchievement and CheckTimeAchievement record
 * whether help was used and how long the scene took, under keys built from the lowercased scene
 * name. Later, GiveHintSkipAchievement and GiveTimeAchievements read those keys back and compare
 * totals with fixed thresholds. Results live in SaverAdapter's common-player store and its plain
 * store, and a granted achievement is marked by an "Achievement_" key plus the enum's integer
 * value, which stops it being granted twice. ForbiddenByEdition turns most of these paths into
 * no-ops in the demo editions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AchievementsController : MonoBehaviour
{
    /// <summary>
    /// Singleton reference, set by the first controller to wake.
    /// </summary>
    public static AchievementsController Instance;

    [SerializeField]
    private AchievementsMgHoNamesContainer _mgHoNamesContainer;

    [SerializeField]
    private AchievementsContainer container;

    /// <summary>
    /// Persisted as "HoInTimeRow": each HO scene finished in under 180 seconds appends "/name", so
    /// the number of '/' characters is the current streak length that CheckMultyTimeAchievements
    /// reads.
    /// </summary>
    private string _hoInTimeRow = "";

    /// <summary>
    /// Maps a count of MG scenes cleared without help to the achievement granted once that count is
    /// reached. AddAllHoAndMgAchievements may add an entry for the whole MG list.
    /// </summary>
    private Dictionary<int, ACHIEVEMENTTYPE> _mgNoSkip = new()
    {
        {1, ACHIEVEMENTTYPE.ONEMGNOSKIP },
        {3, ACHIEVEMENTTYPE.THREEMGNOSKIP },
        {5, ACHIEVEMENTTYPE.FIVEMGNOSKIP },
        {10, ACHIEVEMENTTYPE.TENMGNOSKIP }
    };

    /// <summary>
    /// Same thresholds, for HO scenes cleared without a hint.
    /// </summary>
    private Dictionary<int, ACHIEVEMENTTYPE> _hoNoHint = new()
    {
        {1, ACHIEVEMENTTYPE.ONEHONOHINT },
        {3, ACHIEVEMENTTYPE.THREEHONOHINT },
        {5, ACHIEVEMENTTYPE.FIVEHONOHINT },
        {10, ACHIEVEMENTTYPE.TENHONOHINT }
    };

    /// <summary>
    /// Maps the length of the under-180-second HO streak to its achievement; only an exact match
    /// with the streak length at check time grants it.
    /// </summary>
    private Dictionary<int, ACHIEVEMENTTYPE> _hoFast = new()
    {
        {3, ACHIEVEMENTTYPE.THREEHOFAST },
        {5, ACHIEVEMENTTYPE.FIVEHOFAST },
        {10, ACHIEVEMENTTYPE.TENHOFAST }
    };

    /// <summary>
    /// Tiers for finding items quickly: how many consecutive picks must fall within how many
    /// seconds.
    /// </summary>
    private List<HoPickItemAchievementInfo> _hoPickItems = new()
    {
        new (3, 3.0f, ACHIEVEMENTTYPE.THREEITEMSEC),
        new (5, 5.0f, ACHIEVEMENTTYPE.FIVEITEMSEC),
        new (10, 10.0f, ACHIEVEMENTTYPE.TENITEMSEC)
    };

    /// <summary>
    /// Pick timestamps from Time.realtimeSinceStartup, newest at index 0, capped at
    /// hoPickItemsTimingListMaxSize. The cap of 10 equals the largest ItemsCount in _hoPickItems,
    /// so every tier can still be checked.
    /// </summary>
    private List<float> hoPickItemsTimingList = new();

    private int hoPickItemsTimingListMaxSize = 10;

    /// <summary>
    /// Set by ExecuteWinEventAndGiveAchievements and cleared by OnWinEventComplete; they hold the
    /// event whose completion triggers the grants and the scene name those grants use.
    /// </summary>
    private OnEnableEvent _winEvent;
    private string _winEventSceneName;

    public AchievementsMgHoNamesContainer MgHoNamesContainer => _mgHoNamesContainer;

    public AchievementsContainer Container { get => container; private set => container = value; }

    /// <summary>
    /// »збавл€емс€ от дублирующихс€ достижений
    /// </summary>
    private void Awake()
    {
        // A second controller destroys its own GameObject, so only the first one's threshold
        // tables and win-event state are used.
        if (!Instance)
        {
            Instance = this;
            AddAllHoAndMgAchievements();
        }
        else
            Destroy(gameObject);
    }

    /// <summary>
    /// »нициализаци€ ачивок за отсутствие пропусков в ћ» игр и хинтов в HO сцен
    /// </summary>
    private void AddAllHoAndMgAchievements()
    {
        if (EditionManager.Instance.AllLevelsPresent)
        {
            // The whole-list achievement is keyed by the number of names. If that number equals an
            // existing threshold (for example 10 MG names and TENMGNOSKIP), TryAdd fails, the
            // existing entry stays and only a warning is logged.
            if (!_mgNoSkip.TryAdd(_mgHoNamesContainer.MgNames.Count, ACHIEVEMENTTYPE.ALLMGNOSKIP))
                Debug.LogWarning($"<color=red>AchievementsController</color>: {ACHIEVEMENTTYPE.ALLMGNOSKIP.ToString()} achievement can't be added, because it's the same as {_mgNoSkip[_mgHoNamesContainer.MgNames.Count]}. It's not allowed by design.");
            if (!_hoNoHint.TryAdd(_mgHoNamesContainer.HoNames.Count, ACHIEVEMENTTYPE.ALLHONOHINT))
                Debug.LogWarning($"<color=red>AchievementsController</color>: {ACHIEVEMENTTYPE.ALLHONOHINT.ToString()} achievement can't be added, because it's the same as {_hoNoHint[_mgHoNamesContainer.HoNames.Count]}. It's not allowed by design.");
        }
    }

    #region Checks and provide achievements
    /// <summary>
    /// ѕровер€ет запускалась ли сцена без помощи
    /// </summary>
    /// <param name="name"></param>
    /// <param name="wasUsedHintSkip"></param>
    public void CheckHintSkipAchievement(string name, bool wasUsedHintSkip)
    {
        if (ForbiddenByEdition()) return;

        // Keys are built from the lowercased name, so the name lists must hold lowercase entries
        // for the lookup below to match.
        name = name.ToLower();

        if (!_mgHoNamesContainer.MgNames.Contains(name) && !_mgHoNamesContainer.HoNames.Contains(name))
        {
            Debug.LogWarning($"Object {name} is not included in achievements or name is incorrect.");
            return;
        }

        SaveHintSkipBool(name, wasUsedHintSkip);
    }

    /// <summary>
    /// ¬ыдает ачивку за запуск MG без помощи
    /// </summary>
    /// <param name="name"></param>
    public void GiveHintSkipAchievement(string name)
    {
        if (ForbiddenByEdition()) return;


        int sceneCount = 0;
        // Sums the common-player no-help flags over all scenes of the same kind as name. The "ho"
        // prefix test is case-sensitive. SaveHintSkipBool writes 1 there, so the sum is the number
        // of scenes cleared without help.
        List<string> changeableList = name.StartsWith("ho") ? _mgHoNamesContainer.HoNames : _mgHoNamesContainer.MgNames;
        foreach (string s in changeableList)
        {
            if (SaverAdapter.CommonPlayerHasKey(s + "_noHelpAchievement"))
            {
                sceneCount += SaverAdapter.CommonPlayerGetInt(s + "_noHelpAchievement");
            }
        }

        Dictionary<int, ACHIEVEMENTTYPE> achievementsByCount = name.StartsWith("ho") ? _hoNoHint : _mgNoSkip;
        // Every unmet threshold up to the count is granted in this one call: with 4 clean HO
        // scenes and none granted yet, ONEHONOHINT and THREEHONOHINT are both saved and shown.
        foreach (KeyValuePair<int, ACHIEVEMENTTYPE> keyValuePair in achievementsByCount)
        {
            if (!SaverAdapter.CommonPlayerHasKey("Achievement_" + ((int)keyValuePair.Value).ToString()))
            {
                if (sceneCount >= keyValuePair.Key)
                {
                    SaverAdapter.CommonPlayerSetInt("Achievement_" + ((int)keyValuePair.Value).ToString(), 1);
                    SaverAdapter.Save();
                    InterfaceController.Instance.ShowAchievementRequest(container[keyValuePair.Value]);

                }
            }
        }
    }

    /// <summary>
    /// ѕровер€ет врем€ прохождени€ сцены, чтобы выдать/сохранить промежуточный результат по достижению в зависимости от того было ли использовано в сцене игроком
    /// </summary>
    public void CheckTimeAchievement(string name, float time)
    {
        if (ForbiddenByEdition()) return;

        name = name.ToLower();
        int helpUsed = 1;

        if (!_mgHoNamesContainer.MgNames.Contains(name) && !_mgHoNamesContainer.HoNames.Contains(name))
        {
            Debug.LogWarning($"Object {name} is not included in achievements or name is incorrect.");
            return;
        }

        // helpUsed drops to 0 only when SaveHintSkipBool has stored the plain-store 0 that marks
        // help as used. CheckHintSkipAchievement must therefore run for the scene before this call
        // for the help to count.
        if (SaverAdapter.HasKey(name + "_noHelpAchievement"))
            helpUsed = SaverAdapter.GetInt(name + "_noHelpAchievement");
        // A run with help is recorded as 301 seconds. That is above both the 60 and 180 second
        // limits, so the run can earn no time achievement and cannot extend the HO streak.
        SaveTime(name, helpUsed > 0 ? time : 301.0f);
    }

    /// <summary>
    /// ¬ыдает ачивки за выполнение мини игры и hidden object за определенное количество времени
    /// </summary>
    /// <param name="name"></param>
    public void GiveTimeAchievements(string name)
    {
        // 301 is the no-record value and fails every time check. The common-player time is written
        // only for runs under 60 seconds, and HO scenes fall back to the plain-store time. MG
        // scenes without a common-player time stay at 301, and a plain-store MG time could not
        // pass the 60-second check anyway.
        float time = 301.0f;
        if (SaverAdapter.CommonPlayerHasKey(name + "_timeCounterAchievement"))
        {
            time = SaverAdapter.CommonPlayerGetFloat(name + "_timeCounterAchievement");
        } else if (name.StartsWith("ho"))
        {
            if (SaverAdapter.HasKey(name + "_timeCounterAchievement"))
                time = SaverAdapter.GetFloat(name + "_timeCounterAchievement");
        }

        CheckSingleTimeAchievements(name, time);
        if (name.StartsWith("ho"))
        {
            // Only HO scenes feed the streak, so only they check the streak achievements.
            CheckMultyTimeAchievements();
        }
    }

    /// <summary>
    /// ¬ыдает ачивку об отсутствии миссклика в HO сцены
    /// </summary>
    /// <param name="name"></param>
    public void GiveHONoMissclickAchievement(string name)
    {
        if (ForbiddenByEdition()) return;

        bool missclicked = false;
        // A stored true under name_missclicked means the run had a misclick. The flag is deleted
        // so the next run starts without it, and no achievement is given.
        if (SaverAdapter.GetBool(name + "_missclicked", missclicked))
        {
            SaverAdapter.DeleteKey(name + "_missclicked");
            SaverAdapter.Save();
            return;
        }
        if (!SaverAdapter.CommonPlayerHasKey("Achievement_" + ((int)ACHIEVEMENTTYPE.NOMISSCLICKHO).ToString()))
        {
            SaverAdapter.CommonPlayerSetInt("Achievement_" + ((int)ACHIEVEMENTTYPE.NOMISSCLICKHO).ToString(), 1);
            SaverAdapter.Save();
            InterfaceController.Instance.ShowAchievementRequest(container[ACHIEVEMENTTYPE.NOMISSCLICKHO]);
        }
    }

    /// <summary>
    /// ‘ункци€ дл€ выдачи ачивки в финальном моменте, например по завершению диалога. —начала она активирует евент, а евент в этом скрипте получит ачивку. 
    /// </summary>
    /// <param name="winEvent"></param>
    public void ExecuteWinEventAndGiveAchievements(GameObject winEvent)
    {
        _winEvent = winEvent.GetComponent<OnEnableEvent>();
        // Removing the handler before adding it keeps it attached only once, even if this is
        // called again with the same event object.
        _winEvent.OnEnableEventComplete -= OnWinEventComplete;
        _winEvent.OnEnableEventComplete += OnWinEventComplete;
        // The later grants use the name of the Unity scene that contains winEvent as their scene
        // key.
        _winEventSceneName = winEvent.scene.name;
        winEvent.SetActive(true);
    }

    private void OnWinEventComplete()
    {
        if (ForbiddenByEdition()) return;

        GiveHintSkipAchievement(_winEventSceneName);
        GiveTimeAchievements(_winEventSceneName);
        // Detaching and clearing the fields leaves the controller ready for the next win event.
        _winEvent.OnEnableEventComplete -= OnWinEventComplete;
        _winEvent = null;
        _winEventSceneName = "";
    }

    /// <summary>
    /// ѕровер€ет, нужно ли выдать ачивку за прохождении сцены менее, чем за определенное количество времени
    /// </summary>
    /// <param name="name"></param>
    /// <param name="time"></param>
    private void CheckSingleTimeAchievements(string name, float time)
    {
        // One achievement per kind: an HO run or an MG run under 60 seconds, each granted only
        // once.
        if (name.StartsWith("ho"))
        {
            if (time < 60 && !SaverAdapter.CommonPlayerHasKey("Achievement_" + ((int)ACHIEVEMENTTYPE.ONEMINUTEHO).ToString()))
            {
                SaverAdapter.CommonPlayerSetInt("Achievement_" + ((int)ACHIEVEMENTTYPE.ONEMINUTEHO).ToString(), 1);
                SaverAdapter.Save();
                InterfaceController.Instance.ShowAchievementRequest(container[ACHIEVEMENTTYPE.ONEMINUTEHO]);
            }
        }
        else
        {
            if (time < 60 && !SaverAdapter.CommonPlayerHasKey("Achievement_" + ((int)ACHIEVEMENTTYPE.ONEMINUTEMG).ToString()))
            {
                SaverAdapter.CommonPlayerSetInt("Achievement_" + ((int)ACHIEVEMENTTYPE.ONEMINUTEMG).ToString(), 1);
                SaverAdapter.Save();
                InterfaceController.Instance.ShowAchievementRequest(container[ACHIEVEMENTTYPE.ONEMINUTEMG]);
            }
        }
    }

    /// <summary>
    /// ≈сли игрок не использовал помощь в конкретной сцене, то эта функци€ сохранит соответствующую информацию.
    /// </summary>
    /// <param name="name"></param>
    /// <param name="wasUsedHintSkip"></param>
    private void SaveHintSkipBool(string name, bool wasUsedHintSkip)
    {
        if (!wasUsedHintSkip)
        {
            // A clean run writes the common-player 1 only when neither store has a flag yet, and a
            // run with help writes the plain-store 0 only when none is there. The first outcome of
            // each kind sticks, and a scene cleared clean and later replayed with help ends up
            // holding both flags.
            if (!SaverAdapter.CommonPlayerHasKey(name + "_noHelpAchievement") && !SaverAdapter.HasKey(name + "_noHelpAchievement"))
            {
                SaverAdapter.CommonPlayerSetInt(name + "_noHelpAchievement", 1);
            }
        } else
        {
            if (!(SaverAdapter.HasKey(name + "_noHelpAchievement")))
            {
                SaverAdapter.SetInt(name + "_noHelpAchievement", 0);
            }
        }

        SaverAdapter.Save();
    }

    /// <summary>
    /// ѕереходит ли данное HO в количество времени/очков, за прохождение которого выдаетс€ ачивка. 
    /// </summary>
    /// <param name="name">HO</param>
    /// <param name="time">¬рем€ прохождени€, если было пропущено значение, но OR(либо не было пройдено, либо не до конца пройдено, но использован хинт) --> time = 301</param>
    private void SaveTime(string name, float time)
    {
        if (name.StartsWith("ho"))
        {
            _hoInTimeRow = "";
            if (SaverAdapter.CommonPlayerHasKey("HoInTimeRow"))
            {
                _hoInTimeRow = SaverAdapter.CommonPlayerGetString("HoInTimeRow");
            }

            // A run under 180 seconds appends the scene if its name isn't already in the string. A
            // slower run resets the streak only when the scene has no no-help flag in either
            // store, so a help run recorded as 301 leaves the streak as it is. Exactly 180 changes
            // nothing.
            if (time < 180 && !_hoInTimeRow.Contains(name))
            {
                _hoInTimeRow += "/";
                _hoInTimeRow += name;
            }
            else if (time > 180 && !SaverAdapter.HasKey(name + "_noHelpAchievement") && !SaverAdapter.CommonPlayerHasKey(name + "_noHelpAchievement"))
            {
                _hoInTimeRow = "";
            }

            SaverAdapter.CommonPlayerSetString("HoInTimeRow", _hoInTimeRow);
        }

        // Times under 60 go to the common-player store and others to the plain store, each only if
        // no time is stored yet, so the first time per scene is kept. Example: 45 seconds on a
        // first run stores 45, and a later 30 is ignored.
        if (time < 60)
        {
            if (!SaverAdapter.CommonPlayerHasKey(name + "_timeCounterAchievement") && !SaverAdapter.HasKey(name + "_timeCounterAchievement"))
                SaverAdapter.CommonPlayerSetFloat(name + "_timeCounterAchievement", time);
        }
        else if (!SaverAdapter.HasKey(name + "_timeCounterAchievement"))
        {
            SaverAdapter.SetFloat(name + "_timeCounterAchievement", time);
        }
        SaverAdapter.Save();
    }

    private void CheckMultyTimeAchievements()
    {
        _hoInTimeRow = "";
        if (SaverAdapter.CommonPlayerHasKey("HoInTimeRow"))
        {
            _hoInTimeRow = SaverAdapter.CommonPlayerGetString("HoInTimeRow");
        }

        // Counts '/' separators: "/ho1/ho2/ho3" splits into four parts, giving 3 and THREEHOFAST;
        // an empty string gives 0.
        int counter = _hoInTimeRow.Split('/').Length - 1;

        // Only a streak length equal to a key grants anything; a streak of 4, for example, grants
        // nothing.
        if (_hoFast.ContainsKey(counter))
        {
            if (!SaverAdapter.CommonPlayerHasKey("Achievement_" + ((int)_hoFast[counter]).ToString()))
            {
                SaverAdapter.CommonPlayerSetInt("Achievement_" + ((int)_hoFast[counter]).ToString(), 1);
                SaverAdapter.Save();
                InterfaceController.Instance.ShowAchievementRequest(container[_hoFast[counter]]);
            }
        }
    }

    /// <summary>
    /// —ледит за количеством предметов, найденных в HO, чтобы выдать ачивки за скорость сбора этих предметов. 
    /// </summary>
    public void CheckFastItemFoundHOAchievements()
    {
        if (ForbiddenByEdition()) return;

        // The newest stamp goes first, so trimming from the end drops the oldest picks.
        hoPickItemsTimingList.Insert(0, Time.realtimeSinceStartup);
        if (hoPickItemsTimingList.Count > hoPickItemsTimingListMaxSize)
        {
            hoPickItemsTimingList.RemoveRange(hoPickItemsTimingListMaxSize, hoPickItemsTimingList.Count - hoPickItemsTimingListMaxSize);
        }

        // One pick can grant several tiers at once.
        foreach (HoPickItemAchievementInfo achievementInfo in _hoPickItems)
        {
            if (!SaverAdapter.CommonPlayerHasKey("Achievement_" + ((int)achievementInfo.AchievementType).ToString()))
            {
                bool isConsidered = true;
                // A tier needs at least ItemsCount stamps. The newest is compared with each of the
                // next ItemsCount - 1, and any gap above Time fails the tier. Example with stamps
                // 10.0, 9.0, 7.5 (newest first): for 3 items the largest gap is 2.5, within 3.0,
                // so THREEITEMSEC is granted.
                if (hoPickItemsTimingList.Count >= achievementInfo.ItemsCount)
                {
                    for (int i = 1; i < achievementInfo.ItemsCount; i++)
                    {
                        if (hoPickItemsTimingList[0] - hoPickItemsTimingList[i] > achievementInfo.Time)
                        {
                            isConsidered = false;
                            break;
                        }
                    }
                }
                else
                    isConsidered = false;

                if (isConsidered)
                {
                    SaverAdapter.CommonPlayerSetInt("Achievement_" + ((int)achievementInfo.AchievementType).ToString(), 1);
                    SaverAdapter.Save();
                    InterfaceController.Instance.ShowAchievementRequest(container[achievementInfo.AchievementType]);
                }
            }
        }
    }

    /// <summary>
    /// √енерирует запрос на ачивку. 
    /// </summary>
    public void GiveAchievement(ACHIEVEMENTTYPE achievement)
    {
        if (ForbiddenByEdition()) return;

        // An existing flag key makes the call do nothing, so repeated requests grant only once.
        if (!SaverAdapter.CommonPlayerHasKey("Achievement_" + ((int)achievement).ToString()))
        {
            SaverAdapter.CommonPlayerSetInt("Achievement_" + ((int)achievement).ToString(), 1);
            SaverAdapter.Save();
            InterfaceController.Instance.ShowAchievementRequest(container[achievement]);
        }
    }
    #endregion

    /// <summary>
    /// ƒает игроку все ачивки
    /// </summary>
    public void CompleteAllAchievements()
    {
        // ѕроходим/обрабатываем все сцены, чтобы выдать ачивки за сцены
        foreach (string miniGameName in _mgHoNamesContainer.MgNames)
        {
            // Each scene passes through the recording paths as a help-free run of 0 seconds, which
            // meets the hint, one-minute and streak limits. The grant calls run only when an
            // InterfaceController exists, since they use it to show popups.
            SaveHintSkipBool(miniGameName, false);
            CheckTimeAchievement(miniGameName, 0f);
            if (InterfaceController.Instance != null)
            {
                GiveHintSkipAchievement(miniGameName);
                GiveTimeAchievements(miniGameName);
            }
        }
        foreach (string hoName in _mgHoNamesContainer.HoNames)
        {
            SaveHintSkipBool(hoName, false);
            CheckTimeAchievement(hoName, 0f);
            if (InterfaceController.Instance != null)
            {
                GiveHintSkipAchievement(hoName);
                GiveTimeAchievements(hoName);
            }
        }

        // ƒаем игроку все ачивки, которые еще не были выданны ранее
        var values = Enum.GetValues(typeof(ACHIEVEMENTTYPE)).Cast<ACHIEVEMENTTYPE>();
        // With an interface, GiveAchievement shows each new achievement and skips those already
        // held. Without one, every flag is written directly and saved once.
        if (InterfaceController.Instance != null)
        {
            foreach (var value in values)
            {
                GiveAchievement(value);
            }
        }
        else
        {
            foreach (var value in values)
            {
                SaverAdapter.CommonPlayerSetInt("Achievement_" + ((int)value).ToString(), 1);
            }
            SaverAdapter.Save();
        }
    }

    /// <summary>
    /// True for the two demo editions, which makes the gated achievement paths return early.
    /// </summary>
    private bool ForbiddenByEdition()
    {
        // Ќе даем пользоватьс€ сборниками достижений, если не купили игру
        return EditionManager.Instance.CurrentEdition == EditionType.DemoEdition ||
            EditionManager.Instance.CurrentEdition == EditionType.StandardDemoEdition;
    }
}
