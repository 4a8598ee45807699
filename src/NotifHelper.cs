/// <summary>
/// Settings for the time-lock notifications.
/// </summary>
public static class NotifHelper
{
  /// <summary>
  /// With DEBUG_NOTIFICATION the locks shrink to single minutes. Off in the game.
  /// </summary>
  public const bool DEBUG_NOTIFICATION = false;
}
