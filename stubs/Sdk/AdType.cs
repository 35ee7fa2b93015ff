// Stand-in for the phone SDK's ad kinds, as PluginManager's ad show/remove events name them.
public enum AdType
{
    PopupPanel,
    k_AdsType_FullScreenTable,
    k_AdsType_RewardVideo,
    k_AdsType_Banner
}
