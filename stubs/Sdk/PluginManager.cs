// Stand-in for the phone SDK's plugin manager: ads, purchases, restores, the network check,
// rating, quitting and native alerts (internalSDk). It answers unpaid: store requests start and
// end but never succeed, reward ads are not ready, and only a test's own call to one of the
// "stand-in only" members below reports a purchase, a restore, a reward or a popup ad.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>Stand-in for the SDK's native bridge: the OS alert dialog is recorded, not shown.</summary>
public class InternalSDK
{
    /// <summary>Stand-in only: every alert message in order.</summary>
    public readonly List<string> Alerts = new List<string>();

    public void popAlertDialog(string message)
    {
        Alerts.Add(message);
    }
}

public class PluginManager
{
    static PluginManager s_instance;

    /// <summary>Network state the check answers with; the host may set it (default true).</summary>
    public static bool netAvailable = true;

    static PluginManager()
    {
        StandIn.Resetting += () =>
        {
            s_instance = null;
            netAvailable = true;
        };
        StandIn.FrameTick += () =>
        {
            if (s_instance != null)
                s_instance.EndDueRequests();
        };
    }

    public static PluginManager Instance
    {
        get
        {
            if (s_instance == null)
                s_instance = new PluginManager();
            return s_instance;
        }
    }

    public InternalSDK internalSDk = new InternalSDK();

    /// <summary>Ads removed by a purchase. Starts false; only the game (or a test) sets it.</summary>
    public bool IsAdRemovedByIAP { get; set; }

    public event Action<string> OnPurchaseSuccessEvent;
    public event Action<string[]> OnRestoreQuerySuccessEvent;
    public event Action OnStartIapEvent;
    public event Action OnEndIapEvent;
    public event Action<string, int, bool> OnAdsRewardHandler;
    public event Action<AdType> OnAdsShowHandler;
    public event Action<AdType> OnAdsRemoveHandler;

    // ---- records and switches for the host (stand-in only) ----

    /// <summary>Stand-in only: product ids passed to PurchaseById, in order.</summary>
    public readonly List<string> PurchaseRequests = new List<string>();
    /// <summary>Stand-in only: RestoreAllPurchases calls.</summary>
    public int RestoreRequests;
    /// <summary>Stand-in only: ShowRewardAdOrShowCrossIfRewardNotReady calls.</summary>
    public int RewardAdRequests;
    /// <summary>Stand-in only: ShowInterstitialRewardAd calls.</summary>
    public int InterstitialRewardAdRequests;
    /// <summary>Stand-in only: AddNetworkCheckCallBack calls.</summary>
    public int NetworkChecks;
    /// <summary>Stand-in only: RateUs calls.</summary>
    public int RateUsCalls;
    /// <summary>Stand-in only: QuitGame calls.</summary>
    public int QuitCalls;

    /// <summary>
    /// Stand-in only: when a test sets it, reward ads "show" (the show methods answer true and
    /// wait for ReportReward or CloseRewardAd); it grants nothing by itself. Default false.
    /// </summary>
    public bool RewardReady;

    /// <summary>Stand-in only: the reward ad now showing, if any.</summary>
    public AdType? ShowingRewardAd { get; private set; }
    /// <summary>Stand-in only: whether a popup ad is showing (ShowPopupAd without ClosePopupAd).</summary>
    public bool PopupAdShowing { get; private set; }
    /// <summary>Stand-in only: store requests started and not yet ended.</summary>
    public int OpenIapRequests { get { return m_openRequests.Count; } }

    // frame at which each open store request started; each ends on a later frame
    readonly List<int> m_openRequests = new List<int>();
    Action<bool> m_interstitialResult;

    // ---- the SDK's API as the game calls it ----

    /// <summary>Always calls back, at once, with netAvailable.</summary>
    public void AddNetworkCheckCallBack(Action<bool> callBack)
    {
        NetworkChecks++;
        if (callBack != null)
            callBack(netAvailable);
    }

    /// <summary>Starts a store request that ends on a later frame without a purchase.</summary>
    public void PurchaseById(string productId)
    {
        PurchaseRequests.Add(productId);
        StartRequest();
    }

    /// <summary>Starts a store request that ends on a later frame with nothing restored.</summary>
    public void RestoreAllPurchases()
    {
        RestoreRequests++;
        StartRequest();
    }

    /// <summary>Not ready unless RewardReady: answers false and shows nothing.</summary>
    public bool ShowRewardAdOrShowCrossIfRewardNotReady()
    {
        RewardAdRequests++;
        if (!RewardReady || ShowingRewardAd != null)
            return false;
        ShowRewardAd(AdType.k_AdsType_RewardVideo);
        return true;
    }

    /// <summary>Not ready unless RewardReady: calls back false at once. When ready, the result
    /// waits for ReportReward (true unless skipped) or CloseRewardAd (false).</summary>
    public void ShowInterstitialRewardAd(Action<bool> onResult)
    {
        InterstitialRewardAdRequests++;
        if (!RewardReady || ShowingRewardAd != null)
        {
            if (onResult != null)
                onResult(false);
            return;
        }
        m_interstitialResult = onResult;
        ShowRewardAd(AdType.k_AdsType_FullScreenTable);
    }

    public void RateUs()
    {
        RateUsCalls++;
    }

    public void QuitGame()
    {
        QuitCalls++;
    }

    // ---- stand-in only: a test's own reports ----

    /// <summary>Stand-in only: the store reports a purchase of this id (OnPurchaseSuccessEvent);
    /// an open store request then ends.</summary>
    public void ReportPurchase(string productId)
    {
        if (productId == null)
            throw new ArgumentNullException("productId");
        if (OnPurchaseSuccessEvent != null)
            OnPurchaseSuccessEvent(productId);
        EndOldestRequest();
    }

    /// <summary>Stand-in only: the store reports these ids restored (OnRestoreQuerySuccessEvent);
    /// an open store request then ends.</summary>
    public void ReportRestore(params string[] productIds)
    {
        if (OnRestoreQuerySuccessEvent != null)
            OnRestoreQuerySuccessEvent(productIds ?? new string[0]);
        EndOldestRequest();
    }

    /// <summary>Stand-in only: the ad network reports a reward (OnAdsRewardHandler), then the
    /// reward ad showing, if any, answers its callback (true unless skipped) and closes.</summary>
    public void ReportReward(string itemName = "reward", int amount = 1, bool isSkipped = false)
    {
        if (OnAdsRewardHandler != null)
            OnAdsRewardHandler(itemName, amount, isSkipped);
        Action<bool> result = m_interstitialResult;
        m_interstitialResult = null;
        if (result != null)
            result(!isSkipped);
        CloseRewardAd();
    }

    /// <summary>Stand-in only: the reward ad showing is closed without a reward (its callback,
    /// if any, answers false; OnAdsRemoveHandler with its type).</summary>
    public void CloseRewardAd()
    {
        Action<bool> result = m_interstitialResult;
        m_interstitialResult = null;
        if (result != null)
            result(false);
        if (ShowingRewardAd == null)
            return;
        AdType type = ShowingRewardAd.Value;
        ShowingRewardAd = null;
        if (OnAdsRemoveHandler != null)
            OnAdsRemoveHandler(type);
    }

    /// <summary>Stand-in only: a popup ad shows (OnAdsShowHandler with AdType.PopupPanel).</summary>
    public void ShowPopupAd()
    {
        PopupAdShowing = true;
        if (OnAdsShowHandler != null)
            OnAdsShowHandler(AdType.PopupPanel);
    }

    /// <summary>Stand-in only: the popup ad closes (OnAdsRemoveHandler with AdType.PopupPanel).</summary>
    public void ClosePopupAd()
    {
        PopupAdShowing = false;
        if (OnAdsRemoveHandler != null)
            OnAdsRemoveHandler(AdType.PopupPanel);
    }

    // ---- internals ----

    void ShowRewardAd(AdType type)
    {
        ShowingRewardAd = type;
        if (OnAdsShowHandler != null)
            OnAdsShowHandler(type);
    }

    void StartRequest()
    {
        m_openRequests.Add(Time.frameCount);
        if (OnStartIapEvent != null)
            OnStartIapEvent();
    }

    void EndOldestRequest()
    {
        if (m_openRequests.Count == 0)
            return;
        m_openRequests.RemoveAt(0);
        if (OnEndIapEvent != null)
            OnEndIapEvent();
    }

    // Each request ends once, on the first frame after the one it started in.
    void EndDueRequests()
    {
        int due = 0;
        while (due < m_openRequests.Count && m_openRequests[due] < Time.frameCount)
            due++;
        for (int i = 0; i < due; i++)
            EndOldestRequest();
    }
}
