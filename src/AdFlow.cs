/// <summary>
/// The places in the game that may show an ad; AdManager maps each to an AdType.
/// </summary>
public enum AdFlow {
  Change,
  Create,
  Quest,
  Colorize,
  Greenscreen,
  BuySlime,
  Guess,
  GetEnergy,
  GetEnergyBackup
}
