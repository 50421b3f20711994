// Stand-in for the Poki web ad SDK's Unity component (not the SDK): a singleton that shows no ads.
// gameplayStart/gameplayStop and the breaks are noted in Log and on the console; a commercial
// break calls its callback at once; a rewarded break calls back at once with no reward, unless a
// test has set rewardNextBreak for the next one.
using System.Collections.Generic;
using UnityEngine;

public class PokiUnitySDK : MonoBehaviour
{
    public delegate void CommercialBreakDelegate();
    public delegate void RewardedBreakDelegate(bool withReward);

    /// <summary>Stand-in only: the calls noted since this scene's SDK object was first used.</summary>
    public static List<string> Log = new List<string>();

    private static PokiUnitySDK instance;

    public static PokiUnitySDK Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<PokiUnitySDK>();
                if (instance == null) instance = new GameObject("PokiUnitySDK").AddComponent<PokiUnitySDK>();
                Log.Clear();
            }
            return instance;
        }
    }

    public bool adblocked;
    public bool isShowingAd;
    /// <summary>Stand-in only: the next rewarded break rewards; only a test's own call sets it.</summary>
    public bool rewardNextBreak;

    public CommercialBreakDelegate commercialBreakCallBack;
    public RewardedBreakDelegate rewardedBreakCallBack;

    private static void Note(string call)
    {
        Log.Add(call);
        Debug.Log("PokiUnitySDK: " + call);
    }

    public void init() => Note("init");

    public void gameplayStart() => Note("gameplayStart");

    public void gameplayStop() => Note("gameplayStop");

    public void commercialBreak()
    {
        Note("commercialBreak");
        commercialBreakCallBack?.Invoke();
    }

    public void rewardedBreak()
    {
        bool reward = rewardNextBreak;
        rewardNextBreak = false;
        Note("rewardedBreak");
        rewardedBreakCallBack?.Invoke(reward);
    }
}
