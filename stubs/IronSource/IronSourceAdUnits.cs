// Stand-in for the ironSource SDK's IronSourceAdUnits ad unit names.
public static class IronSourceAdUnits
{
    public const string REWARDED_VIDEO = "rewardedvideo";
    public const string INTERSTITIAL = "interstitial";
}
