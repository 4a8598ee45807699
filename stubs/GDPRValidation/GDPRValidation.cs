// Stand-in for the GDPRValidation consent-status helper: answers one frame later from a setting (default: in the EU, no error).
using System;
using UnityEngine;

public static class GDPRValidation
{
    /// <summary>Test switch: the answer's isEU.</summary>
    public static bool isEU = true;

    /// <summary>Test switch: the answer's error; "" means the lookup succeeded.</summary>
    public static string error = "";

    /// <summary>
    /// Calls cb(isEU, error) one frame later with the values the settings hold at that time. The host
    /// behaviour is not needed here (the real helper runs its web request on it).
    /// </summary>
    public static void GDPRStatusCheck(MonoBehaviour host, string publisherId, Action<bool, string> cb)
    {
        Engine.AfterFrames(1, () =>
        {
            if (cb != null)
            {
                cb(isEU, error);
            }
        });
    }
}
