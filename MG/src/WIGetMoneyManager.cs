/*
 * Awards coins for hidden-object scenes based on miss clicks and for mini-games based on play
 * time. Counts and elapsed time persist through SaverAdapter, so a paused mini-game resumes its
 * timer later. Coins already received are stored per name, and only the difference from the new
 * reward is added, which can also reduce the balance. The static methods act through Instance and
 * do nothing without it. Timing starts with StartTrackMgTime and ends with PauseTrackMgTime,
 * StopAndCheckTrackMgTime or BreakTrackMgTime.
 */
using System.Collections;
using UnityEngine;
using HOSystem;
using Shop;

public class WIGetMoneyManager : MonoBehaviour
{
    public static WIGetMoneyManager Instance;

    //for mgs
    private string currentMgName;
    private float mgTime;
    private Coroutine mgTimerCoroutine;


    /// <summary>
    /// A later manager does not replace Instance but is still kept across scene loads.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
            Instance = this;
        DontDestroyOnLoad(gameObject);
    }
    /// <summary>
    /// This counts only while the current scene is an HOController, under
    /// "&lt;HOName&gt;_missclickcount", and saves after every click.
    /// </summary>
    public static void IncreaseHOMissClickCount()
    {
        if (Instance != null && HOManager.CurrentHO != null && HOManager.CurrentHO is HOController)
        {
            string key = HOManager.CurrentHO.HOName + "_missclickcount";
            int missClickCount = SaverAdapter.GetInt(key) + 1;
            SaverAdapter.SetInt(key, missClickCount);            
            SaverAdapter.Save();

            Debug.Log(missClickCount);
        }
    }
    public static void CheckHOMissClickCount()
    {
        if (Instance != null && HOManager.CurrentHO != null && HOManager.CurrentHO is HOController)
        {
            string key = HOManager.CurrentHO.HOName + "_missclickcount";
            int missClickCount = SaverAdapter.GetInt(key);//for 1 attempt

            int coinsCountToReceive;
            // The tiers are 0 misses for 3 coins, 1–4 for 2, 5–10 for 1 and 11 or more for 0.
            if (missClickCount == 0)
                coinsCountToReceive = 3;
            else if (missClickCount >= 1 && missClickCount <= 4)
                coinsCountToReceive = 2;
            else if (missClickCount >= 5 && missClickCount <= 10)
                coinsCountToReceive = 1;
            else
                coinsCountToReceive = 0;

            string keyCoins = HOManager.CurrentHO.HOName + "_receivedcoins";
            var receivedCoins = SaverAdapter.CommonPlayerGetInt(keyCoins);

            // If 1 coin was received before and the reward is now 3, this adds 2 and stores 3. If
            // 3 were received and the reward is now 1, this adds −2.
            var moneyToIncrese = coinsCountToReceive - receivedCoins;
            PlayerCurrencyController.Instance.Count += moneyToIncrese;
            Debug.Log("added " + moneyToIncrese + " coins");            

            SaverAdapter.CommonPlayerSetInt(keyCoins, coinsCountToReceive);
            Debug.Log("save received coins = " + coinsCountToReceive);

            // Deleting the count lets the next attempt start from zero misses.
            if (SaverAdapter.HasKey(key))
                SaverAdapter.DeleteKey(key);

            SaverAdapter.Save();
        }
    }

    public static void StartTrackMgTime(string mgName)
    {
        if (Instance != null)
        {
            Debug.Log("start track mg");

            // Time saved by an earlier PauseTrackMgTime for the same name is loaded, so counting
            // resumes from it.
            Instance.currentMgName = mgName;
            string key = Instance.currentMgName + "_timeCounterWI";
            Instance.mgTime = SaverAdapter.GetFloat(key);
            Instance.mgTimerCoroutine = Instance.StartCoroutine(Instance.TrackMgReplayTime());
        }
    }
    public static void StopAndCheckTrackMgTime()
    {
        if (Instance != null && Instance.mgTimerCoroutine != null)
        {
            Debug.Log("stop and check track mg");

            Instance.StopCoroutine(Instance.mgTimerCoroutine);

            int coinsCountToReceive;

            // Elapsed seconds decide the reward: over 900 earns 1, over 600 earns 2, otherwise 3.
            // For example, 700 s earns 2.
            if (Instance.mgTime > 900) //15 min
                coinsCountToReceive = 1;
            else if (Instance.mgTime > 600) //10 min
                coinsCountToReceive = 2;
            else
                coinsCountToReceive = 3;

            string keyCoins = Instance.currentMgName + "_receivedcoins";


            var receivedCoins = SaverAdapter.CommonPlayerGetInt(keyCoins);

            var moneyToIncrese = coinsCountToReceive - receivedCoins;
            PlayerCurrencyController.Instance.Count += moneyToIncrese;
            Debug.Log("added " + moneyToIncrese + " coins");

            SaverAdapter.CommonPlayerSetInt(keyCoins, coinsCountToReceive);
            Debug.Log("save received coins = " + coinsCountToReceive);

            string key = Instance.currentMgName + "_timeCounterWI";
            if (SaverAdapter.HasKey(key))
                SaverAdapter.DeleteKey(key);
            SaverAdapter.Save();

            Instance.mgTimerCoroutine = null;
            Instance.currentMgName = null;
        }
    }
    /// <summary>
    /// This saves the elapsed time under "&lt;name&gt;_timeCounterWI" and clears the running state,
    /// so a later start with that name continues from it.
    /// </summary>
    public static void PauseTrackMgTime()
    {
        if (Instance != null && Instance.mgTimerCoroutine != null)
        {
            Debug.Log("pause track mg");

            Instance.StopCoroutine(Instance.mgTimerCoroutine);

            SaverAdapter.SetFloat(Instance.currentMgName + "_timeCounterWI", Instance.mgTime);
            SaverAdapter.Save();

            Debug.Log("save time " + Instance.mgTime + " mg: " + Instance.currentMgName);

            Instance.mgTimerCoroutine = null;
            Instance.currentMgName = null;
        }
    }
    /// <summary>
    /// This stops timing and discards the saved time without awarding anything.
    /// </summary>
    public static void BreakTrackMgTime()
    {
        if (Instance != null && Instance.mgTimerCoroutine != null)
        {
            Debug.Log("break track mg");

            Instance.StopCoroutine(Instance.mgTimerCoroutine);

            string key = Instance.currentMgName + "_timeCounterWI";
            if (SaverAdapter.HasKey(key))
                SaverAdapter.DeleteKey(key);
            SaverAdapter.Save();

            Instance.mgTimerCoroutine = null;
            Instance.currentMgName = null;

        }
    }

    /// <summary>
    /// This accumulates scaled deltaTime each frame, so a time scale of 0 stops the count.
    /// </summary>
    protected IEnumerator TrackMgReplayTime()
    {
        while (true)
        {
            mgTime += Time.deltaTime;
            yield return null;
        }
    }    
}
