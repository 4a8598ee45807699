/// <summary>
/// The kind of ad a flow shows.
/// </summary>
public enum AdType {
  Interstitial,
  Rewarded
}
