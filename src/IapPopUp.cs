/*
 * Runs a store popup that sells full-version, all-level, all-content and no-ads unlocks through
 * PluginManager, or unlocks one item with a rewarded ad. OnStart picks the path by shopType.
 * Full_Decora plays an interstitial reward ad at once and then either unlocks or closes. The other
 * types subscribe to the purchase events and grey out buttons for items already owned. Purchase
 * and restore successes go to the Unlock methods, which save flags through UnlockManager, dispatch
 * Messenger unlock events, refresh the buttons and close mini shops. OnDestroy detaches every
 * purchase and video handler.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class IapPopUp : BasePopUp
{
    /// <summary>
    /// Chooses the layout. All is the full store that stays open after an unlock, while Full_Level
    /// and Full_Decora are mini shops that each hide one button and close after an unlock.
    /// </summary>
    public enum IapShopType
    {
        All= 0,
        Full_Level,
        Full_Decora
    }

    /// <summary>
    /// Awake points this at whichever popup woke last, so a newer popup replaces the older one
    /// here, and nothing in this class resets it on destroy.
    /// </summary>
    public static IapPopUp Instance;

    public IapPopUp.IapShopType shopType;
    public UITouchScale btnFullVersion;
    public UITouchScale btnAllLevel;
    public UITouchScale btnAllContent;
    public UITouchScale btnNoAds;
    public UITouchScale btnRestore;
    public UITouchScale btnVideo;
    public Image shopBg;
    public Image miniShopBg;

    /// <summary>
    /// Shown only when a Full_Decora popup opens without a network; the click handlers use
    /// m_IapAlert instead.
    /// </summary>
    private string m_Alert = "Unlocking requires an internet connection yet it seems like you are not connected to the internet. Please check your settings or try again later.";
    private string m_IapAlert = "Please connect to internet and try again!";

    /// <summary>
    /// OnClickVideo only checks this for being non-empty, and its value is not passed anywhere in
    /// this class.
    /// </summary>
    private string m_videoId;
    /// <summary>
    /// cross时调用的回调
    /// </summary>
    private Action callBack;


    private void Awake()
    {
        Instance = this;
    }

    protected override void OnStart()
    {
        base.OnStart();
        // A Full_Decora popup never sets up its buttons: it starts at zero scale and goes straight
        // to an ad, returning before any purchase listeners are added.
        if (shopType == IapShopType.Full_Decora)
        {
            container.localScale = Vector3.zero;
            // The open that follows OnStart then slides the container instead of scaling it to 1.
            animType = AnimType.TopToCenter;

            if (!PluginManager.netAvailable)
            {
                //当前无网络则提示信息
                PluginManager.Instance.internalSDk.popAlertDialog(m_Alert);
                // The popup is destroyed directly instead of closed, and the return keeps listener
                // setup from running on an object that is going away.
                Destroy(gameObject);
                return;
            }
            else
            {
                // The ad result comes back only through this callback. Because of the return
                // below, purchase events never reach a Full_Decora popup.
                PluginManager.Instance.ShowInterstitialRewardAd(delegate (bool flag)
                {
                    if (flag)
                    {
                        // Only a reported success unlocks; a false flag closes the popup, mask and
                        // all, with nothing unlocked.
                        OnUnlocked();
                    }
                    else
                    {
                        Close();
                    }
                });
                return;
            }
        }
        // OnDestroy removes these subscriptions again, so PluginManager does not keep calling into
        // a destroyed popup.
        AddIapListener();
        InitBtns();
    }

    private void InitBtns()
    {
        // This is read once and reused for every button. Owning the full version greys the
        // full-version button on every shop type.
        bool hasPurchasedFullVersion = UnlockManager.instance.GetUnlockFullVersion();

        //获取全内容
        if (hasPurchasedFullVersion)
        {
            btnFullVersion.enabled = false;
            btnFullVersion.GetComponent<Image>().color = Color.gray;
            //获取全内容按钮闪光动画效果销毁
            btnFullVersion.transform.DOKill();
        }

        // Only the full store greys out individual items, while the mini shops hide the button
        // that does not apply. Buttons are only ever disabled and recoloured, never re-enabled, so
        // calling this again after an unlock just greys more.
        if (shopType == IapShopType.All)
        {
            //前景店
            if (shopBg)
            {
                shopBg.sprite = loadedSprite["BackGround/store.png"];
            }

            //解锁新关卡：有购买全内容权限或者已经购买过就显示已解锁不能点击
            if (hasPurchasedFullVersion || UnlockManager.instance.GetUnlockAllLevel())
            {
                btnAllLevel.enabled = false;
                btnAllLevel.GetComponent<Image>().color = Color.gray;
            }

            //获取全部教程：有购全版本权限或者已经购买过
            if (hasPurchasedFullVersion || UnlockManager.instance.GetUnlockAllContent())
            {
                btnAllContent.enabled = false;
                btnAllContent.GetComponent<Image>().color = Color.gray;
            }

            //全部无广告：有购全版本权限或者已经购买过
            if (hasPurchasedFullVersion || PluginManager.Instance.IsAdRemovedByIAP)
            {
                btnNoAds.enabled = false;
                btnNoAds.GetComponent<Image>().color = Color.gray;
            }
        }
        else if (shopType == IapShopType.Full_Decora)
        {
            //迷你商店
            if (miniShopBg)
            {
                miniShopBg.sprite = loadedSprite["BackGround/store_mini.png"];
            }
            //解锁新关卡
            btnAllLevel.gameObject.SetActive(false);
        }
        else if (shopType == IapShopType.Full_Level)
        {
            //迷你商店
            if (miniShopBg)
            {
                miniShopBg.sprite = loadedSprite["BackGround/store_mini.png"];
            }
            //教程更多选择
            btnAllContent.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The checks run in order: ignore the click if the component is disabled, unlock at once in
    /// the editor, alert if the item is already owned, alert if offline, and only then request the
    /// purchase. The unlock is applied later by OnPurchaseSuccess, not by this call.
    /// </summary>
    public void OnClickGetFullVersion()
    {
        if (!enabled)
        {
            return;
        }

        // The editor unlocks without any store call, so the owned and offline checks are never
        // exercised there.
        if (Application.isEditor)
        {
            UnlockedFullVersion();
            return;
        }

        bool hasPurchasedFullVersion = UnlockManager.instance.GetUnlockFullVersion();
        if (hasPurchasedFullVersion)
        {
            PluginManager.Instance.internalSDk.popAlertDialog("You've already purchased all items.");
            return;
        }

        if (PluginManager.netAvailable)
        {
            // This only starts the purchase. OnProductRequestBegin and OnProductRequestEnd block
            // the screen meanwhile, and OnPurchaseSuccess applies the result.
            PluginManager.Instance.PurchaseById(UnlockManager.full_version);
        }
        else
        {
            PluginManager.Instance.internalSDk.popAlertDialog(m_IapAlert);
        }
    }

    /// <summary>
    /// The full version is checked before this item's own flag, so owners of the bundle get the
    /// all-items message.
    /// </summary>
    public void OnClickGetAllContent()
    {
        if (!enabled)
        {
            return;
        }

        if (Application.isEditor)
        {
            UnlockAllContent();
            return;
        }

        bool hasPurchasedFullVersion = UnlockManager.instance.GetUnlockFullVersion();
        if (hasPurchasedFullVersion)
        {
            PluginManager.Instance.internalSDk.popAlertDialog("You've already purchased all items.");
            return;
        }

        bool hasPurchasedAllContent = UnlockManager.instance.GetUnlockAllContent();
        if (hasPurchasedAllContent)
        {
            PluginManager.Instance.internalSDk.popAlertDialog("You've already purchased this item.");
            return;
        }

        if (PluginManager.netAvailable)
        {
            PluginManager.Instance.PurchaseById(UnlockManager.all_content);
        }
        else
        {
            PluginManager.Instance.internalSDk.popAlertDialog(m_IapAlert);
        }
    }

    public void OnClickGetAllLevel()
    {
        if (!enabled)
        {
            return;
        }

        if (Application.isEditor)
        {
            UnlockAllLevel();
            return;
        }

        bool hasPurchasedFullVersion = UnlockManager.instance.GetUnlockFullVersion();
        if (hasPurchasedFullVersion)
        {
            PluginManager.Instance.internalSDk.popAlertDialog("You've already purchased all items.");
            return;
        }

        bool hasPurchasedAllLevel = UnlockManager.instance.GetUnlockAllLevel();
        if (hasPurchasedAllLevel)
        {
            PluginManager.Instance.internalSDk.popAlertDialog("You've already purchased this item.");
            return;
        }

        if (PluginManager.netAvailable)
        {
            PluginManager.Instance.PurchaseById(UnlockManager.all_level);
        }
        else
        {
            PluginManager.Instance.internalSDk.popAlertDialog(m_IapAlert);
        }
    }

    public void OnClickGetNoAds()
    {
        if (!enabled)
        {
            return;
        }

        if (Application.isEditor)
        {
            UnlockNoAds();
            return;
        }

        bool hasPurchasedFullVersion = UnlockManager.instance.GetUnlockFullVersion();
        if (hasPurchasedFullVersion)
        {
            PluginManager.Instance.internalSDk.popAlertDialog("You've already purchased all items.");
            return;
        }

        // Ad removal is read from PluginManager rather than UnlockManager, matching UnlockNoAds,
        // which only sets this flag.
        bool hasPurchased = PluginManager.Instance.IsAdRemovedByIAP;
        if (hasPurchased)
        {
            PluginManager.Instance.internalSDk.popAlertDialog("You've already purchased this item.");
        }
        else
        {
            if (PluginManager.netAvailable)
            {
                PluginManager.Instance.PurchaseById(UnlockManager.no_ads);
            }
            else
            {
                PluginManager.Instance.internalSDk.popAlertDialog(m_IapAlert);
            }
        }
    }




    /// <summary>
    /// Restore is refused for full-version owners, the same guard the purchase buttons use.
    /// Restored ids come back through OnRestoreQuerySuccess.
    /// </summary>
    public void OnClickRestore()
    {
        if (!enabled)
        {
            return;
        }

        if (UnlockManager.instance.GetUnlockFullVersion())
        {
            PluginManager.Instance.internalSDk.popAlertDialog("You've already purchased all items.");
        }
        else
        {
            if (PluginManager.netAvailable)
            {
                PluginManager.Instance.RestoreAllPurchases();
            }
            else
            {
                PluginManager.Instance.internalSDk.popAlertDialog(m_IapAlert);
            }
        }
    }

    /// <summary>
    /// Must be called before OnClickVideo, which does nothing while the id is null or empty. The
    /// action runs at most once after a video unlock and is then cleared.
    /// </summary>
    public void SetVideoUnlockCallback(string id,Action callBack)
    {
        this.callBack = callBack;
        m_videoId = id;
    }

    public void OnClickVideo()
    {
        if (!enabled)
        {
            return;
        }

        if (string.IsNullOrEmpty(m_videoId))
        {
            return;
        }

        if (Application.isEditor)
        {
            OnUnlocked();
            return;
        }
        if (PluginManager.netAvailable)
        {
            // The reward and remove handlers are attached only when this returns true. The reward
            // handler may unlock, while the remove handler only detaches both.
            bool flag = PluginManager.Instance.ShowRewardAdOrShowCrossIfRewardNotReady();
            if (flag)
            {
                //注册
                PluginManager.Instance.OnAdsRewardHandler += OnAdsRewardHandler;
                PluginManager.Instance.OnAdsRemoveHandler += OnAdsRemovedHandler;
            }
        }
        else
        {
            PluginManager.Instance.internalSDk.popAlertDialog(m_IapAlert);
        }
    }

    /// <summary>
    /// Detaches first, so a later ad cannot unlock again through this popup.
    /// </summary>
    void OnAdsRewardHandler(string itemName, int amount, bool isSkipped)
    {
        RemoveAllVideoListeners();
        //跳过不解锁
        if (!isSkipped)
        {
            OnUnlocked();
        }
    }

    /// <summary>
    /// Once the handlers are detached here, a reward event that arrives afterwards no longer
    /// reaches this popup, so nothing unlocks.
    /// </summary>
    void OnAdsRemovedHandler(AdType adType)
    {
        //正常播放完毕不处理，在OnAdsRewardHandler里处理解锁事件
        if (adType == AdType.k_AdsType_FullScreenTable || adType == AdType.k_AdsType_RewardVideo)
        {
            RemoveAllVideoListeners();
        }
    }

    void RemoveAllVideoListeners()
    {
        PluginManager.Instance.OnAdsRewardHandler -= OnAdsRewardHandler;
        PluginManager.Instance.OnAdsRemoveHandler -= OnAdsRemovedHandler;
    }


    


    /// <summary>
    /// Queues the destroy and the callback on onCloseEvent so they run once the close completes.
    /// Clearing callBack after use keeps a second close from invoking it again. Both the
    /// Full_Decora ad and the video path end here.
    /// </summary>
    void OnUnlocked()
    {
        onCloseEvent.AddListener(delegate ()
           {
               //解锁后，调用销毁

               Destroy(gameObject);
               if (callBack != null)
                   callBack();

               callBack = null;
           });

        Close();
    }

    /// <summary>
    /// Swaps this popup for a freshly shown IapPopUp only after this one's close completes. The new
    /// instance's Awake then takes over Instance.
    /// </summary>
    public void OnClickStore()
    {
        if (!enabled)
        {
            return;
        }

        onCloseEvent.AddListener(delegate ()
        {
            //关闭自身，打开完整商店
            Destroy(gameObject);
            Show<IapPopUp>("IapPopUp");
        });

        Close();
    }

    /// <summary>
    /// These four subscriptions must stay in step with RemoveIapListener, which OnDestroy calls.
    /// </summary>
    private void AddIapListener()
    {
        PluginManager.Instance.OnPurchaseSuccessEvent += OnPurchaseSuccess;
        PluginManager.Instance.OnRestoreQuerySuccessEvent += OnRestoreQuerySuccess;
        PluginManager.Instance.OnStartIapEvent += OnProductRequestBegin;
        PluginManager.Instance.OnEndIapEvent += OnProductRequestEnd;
    }
    private void RemoveIapListener()
    {
        PluginManager.Instance.OnPurchaseSuccessEvent -= OnPurchaseSuccess;
        PluginManager.Instance.OnRestoreQuerySuccessEvent -= OnRestoreQuerySuccess;
        PluginManager.Instance.OnStartIapEvent -= OnProductRequestBegin;
        PluginManager.Instance.OnEndIapEvent -= OnProductRequestEnd;
    }

    /// <summary>
    /// Matches the id against the four UnlockManager product ids and ignores any other id. Each
    /// matching branch also refreshes the buttons and may close a mini shop.
    /// </summary>
    private void OnPurchaseSuccess(string iapId)
    {
        if (iapId.Equals(UnlockManager.full_version))
        {
            //没解锁过才更改事件
            UnlockedFullVersion();
        }
        else if (iapId.Equals(UnlockManager.all_content))
        {
            UnlockAllContent();
        }
        else if (iapId.Equals(UnlockManager.all_level))
        {
            UnlockAllLevel();
        }
        else if (iapId.Equals(UnlockManager.no_ads))
        {
            UnlockNoAds();
        }
    }

    private void OnPurchaseFailed(string iapId)
    {
    }

    private void OnPurchaseCancelled(string iapId)
    {
    }

    private void OnRestoreFailed(string iapId)
    {
    }

    /// <summary>
    /// Walks the restored ids in order; null or empty arrays do nothing. A full-version id ends the
    /// loop, because UnlockedFullVersion already dispatches both unlock events and removes ads. Ids
    /// before it are still applied. Example: [all_level, full_version, no_ads] unlocks levels, then
    /// the full version, and no_ads is never reached.
    /// </summary>
    private void OnRestoreQuerySuccess(string[] iapIds)
    {
        if (iapIds != null && iapIds.Length > 0)
        {
            for (int i = 0; i < iapIds.Length; i++)
            {
                string iapId = iapIds[i];
                if (iapId.Equals(UnlockManager.full_version))
                {
                    UnlockedFullVersion();
                    break;
                }
                if (iapId.Equals(UnlockManager.all_content))
                {
                    UnlockAllContent();
                    continue;
                }
                else if (iapId.Equals(UnlockManager.all_level))
                {
                    UnlockAllLevel();
                    continue;
                }
                else if (iapId.Equals(UnlockManager.no_ads))
                {
                    UnlockNoAds();
                    continue;
                }
            }
        }
    }

    /// <summary>
    /// Blocks input while a store request runs. OnProductRequestEnd removes the layer, passing 0.5.
    /// </summary>
    void OnProductRequestBegin()
    {
        BlockLayer.Show("BlockLayer");
    }

    void OnProductRequestEnd()
    {
        BlockLayer.Remove(0.5f);
    }
    private void OnProductsNotReady()
    {
    }

    /// <summary>
    /// The saved flag guards this, so a repeated purchase or restore neither saves again nor
    /// re-dispatches events. InitBtns and the mini-shop close still run every time. The full store
    /// stays open with its buttons greyed.
    /// </summary>
    private void UnlockedFullVersion()
    {
        if (!UnlockManager.instance.GetUnlockFullVersion())
        {
            //全流程购买
            UnlockManager.instance.SaveUnlockFullVersion();
            PluginManager.Instance.IsAdRemovedByIAP = true;
            //解锁内容
            Messenger.DispatchEvent("event_unlock_content");
            //解锁关卡
            Messenger.DispatchEvent("event_unlock_level");
        }

        InitBtns();
        //如果是全部商店界面则设置按钮为灰色不可点击，其他商店界面则回到刚才界面
        if (shopType != IapShopType.All)
        {
            Close();
        }
    }

    /// <summary>
    /// Same guard-then-refresh pattern, but only the content event is dispatched and ads stay on.
    /// </summary>
    private void UnlockAllContent()
    {
        if (!UnlockManager.instance.GetUnlockAllContent())
        {
            //UD标记已购买
            UnlockManager.instance.SaveUnlockAllContent();
            //解锁内容
            Messenger.DispatchEvent("event_unlock_content");
        }

        InitBtns();
        //如果是全部商店界面则设置按钮为灰色不可点击，其他商店界面则回到刚才界面
        if (shopType != IapShopType.All)
        {
            Close();
        }
    }

    /// <summary>
    /// Same pattern as UnlockAllContent, dispatching only the level event.
    /// </summary>
    private void UnlockAllLevel()
    {
        if (!UnlockManager.instance.GetUnlockAllLevel())
        {
            //UD标记已购买
            UnlockManager.instance.SaveUnlockAllLevel();
            //解锁内容
            Messenger.DispatchEvent("event_unlock_level");
        }

        InitBtns();
        //如果是全部商店界面则设置按钮为灰色不可点击，其他商店界面则回到刚才界面
        if (shopType != IapShopType.All)
        {
            Close();
        }
    }

    /// <summary>
    /// Unlike the other unlocks, this saves nothing through UnlockManager, dispatches no event and
    /// never closes a mini shop.
    /// </summary>
    private void UnlockNoAds()
    {
        PluginManager.Instance.IsAdRemovedByIAP = true;
        InitBtns();
    }

    /// <summary>
    /// Runs whichever path OnStart took. Removing a delegate that was never added leaves a C#
    /// delegate unchanged, so detaching both sets is harmless.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();

        RemoveIapListener();
        RemoveAllVideoListeners();
    }
}
