// Stand-in for the desktop open-file dialog behind DebugFileDialog: answers the path a setting names, or "" (closed without a choice).
using System;

public static class FileDialog
{
    /// <summary>Setting (test switch): the path the dialog answers; from env var FILE_DIALOG_PATH, else "".</summary>
    public static string path = Environment.GetEnvironmentVariable("FILE_DIALOG_PATH") ?? "";

    /// <summary>Returns the path setting whatever the title and extensions; "" means cancelled.</summary>
    public static string OpenFilePanel(string title, string extensions)
    {
        return path ?? "";
    }
}
