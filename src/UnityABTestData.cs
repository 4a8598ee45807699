/*
 * Wraps one boolean remote setting: Update reads it from RemoteSettings, falling back to the
 * default, and caches it for Value and TestSummary.
 */
using UnityEngine;

// Reference to AB Test variables, key is not accessible.
internal class UnityABTestData
{
    private string key;
    /// <summary>
    /// Stays false until Update runs, whatever the default is.
    /// </summary>
    private bool value;
    private string desc;
    private bool def;

    public UnityABTestData(string key, string desc, bool def)
    {
        this.key = key;
        this.desc = desc;
        this.def = def;
    }

    public bool Update()
    {
        value = RemoteSettings.GetBool(key, def);
        return value;
    }

    public string TestSummary
    {
        get
        {
            // Encodes the cached flag as "1" or "0", so desc "X" with true gives "X-1".
            string v = (value) ? "1" : "0";
            return desc + "-" + v;
        }
    }

    public bool Value
    {
        get
        {
            return value;
        }
    }

    public bool IsLoaded
    {
        get
        {
            return RemoteSettings.HasKey(key);
        }
    }
}
