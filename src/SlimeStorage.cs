using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Where slimes come from by name: the presets in Resources/Slimes.json (one per base and per
/// decoration), then the gallery slimes saved in PlayerPrefs. Every call hands out a copy, so a
/// caller can change what it gets without changing the stored slime.
/// </summary>
public static class SlimeStorage
{
  public const string GALLERY_KEY = "SlimeGallery";
  public const string PRESETS_RESOURCE = "Slimes";

  [Serializable]
  public class SlimeList
  {
    public List<SlimeData> slimes = new List<SlimeData>();
  }

  private static Dictionary<string, SlimeData> presets = null;

  /// <summary>
  /// The preset or gallery slime with that name, or null when there is none.
  /// </summary>
  public static SlimeData GetSlimeData(string name)
  {
    if (string.IsNullOrEmpty(name))
    {
      return null;
    }

    SlimeData data;
    if (Presets.TryGetValue(name, out data))
    {
      return data.Clone();
    }

    foreach (SlimeData saved in LoadGallery())
    {
      if (saved.name == name)
      {
        return saved;
      }
    }

    return null;
  }

  public static bool IsPreset(string name)
  {
    return name != null && Presets.ContainsKey(name);
  }

  /// <summary>
  /// The saved gallery slimes, ordered by name (a quest slime's "00007_" prefix keeps quest
  /// slimes in level order).
  /// </summary>
  public static List<SlimeData> LoadGallery()
  {
    string json = PlayerPrefs.GetString(GALLERY_KEY, string.Empty);
    if (string.IsNullOrEmpty(json))
    {
      return new List<SlimeData>();
    }
    SlimeList list = JsonUtility.FromJson<SlimeList>(json);
    List<SlimeData> slimes = (list == null || list.slimes == null) ? new List<SlimeData>() : list.slimes;
    slimes.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
    return slimes;
  }

  /// <summary>
  /// Stores the slime under its name, replacing a saved slime of the same name.
  /// </summary>
  public static void SaveSlime(SlimeData data)
  {
    List<SlimeData> slimes = LoadGallery();
    slimes.RemoveAll(s => s.name == data.name);
    slimes.Add(data);
    SaveGallery(slimes);
  }

  public static void DeleteSlime(string name)
  {
    List<SlimeData> slimes = LoadGallery();
    if (slimes.RemoveAll(s => s.name == name) > 0)
    {
      SaveGallery(slimes);
    }
  }

  private static void SaveGallery(List<SlimeData> slimes)
  {
    SlimeList list = new SlimeList();
    list.slimes = slimes;
    PlayerPrefs.SetString(GALLERY_KEY, JsonUtility.ToJson(list));
    PlayerPrefs.Save();
  }

  private static Dictionary<string, SlimeData> Presets
  {
    get
    {
      if (presets == null)
      {
        presets = new Dictionary<string, SlimeData>();
        TextAsset asset = Resources.Load<TextAsset>(PRESETS_RESOURCE);
        if (asset == null)
        {
          Debug.LogError("Slime presets not found: Resources/" + PRESETS_RESOURCE);
        }
        else
        {
          SlimeList list = JsonUtility.FromJson<SlimeList>(asset.text);
          foreach (SlimeData data in list.slimes)
          {
            presets[data.name] = data;
          }
        }
      }
      return presets;
    }
  }
}
