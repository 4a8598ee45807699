/// <summary>
/// Settings for the time-lock notifications.
/// </summary>
public static class NotifHelper
{
  /// <summary>
  /// With DEBUG_NOTIFICATION the locks shrink to single minutes. Off in the game; a static field
  /// rather than a const so that a test may turn it on.
  /// </summary>
  public static bool DEBUG_NOTIFICATION = false;
}
