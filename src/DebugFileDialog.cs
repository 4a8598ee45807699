/// <summary>
/// The desktop file dialog used in place of the device gallery when debugging the greenscreen.
/// </summary>
public static class DebugFileDialog
{
  public enum OpenDialogType
  {
    Image,
    Video
  }

  /// <summary>
  /// Asks the user for an image or video file; the chosen path, or "" when the dialog was closed
  /// without a choice.
  /// </summary>
  public static string OpenDialog(OpenDialogType type)
  {
    string path;
    if (type == OpenDialogType.Video)
    {
      path = FileDialog.OpenFilePanel("Open video", "mp4,mov");
    }
    else
    {
      path = FileDialog.OpenFilePanel("Open image", "png,jpg,jpeg");
    }
    return path ?? string.Empty;
  }
}
