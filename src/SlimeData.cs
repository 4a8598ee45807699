using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One slime as data. A preset (src/Resources/Slimes.json) is either a base, with its colour,
/// physics and sounds, or a decoration, with its children (childCount, childScale, childColors).
/// A gallery slime saved by Slimer.InitSlimeAndSave also names its base, its decorations and their
/// colours. Slimer keeps one decoration entry per slot in Slimer.decoData: a copy of the
/// decoration's data with its own childMaterials, so colouring a slot never touches the preset.
/// </summary>
[Serializable]
public class SlimeData
{
  public string name;
  // The base a gallery slime was made from. Empty for presets, whose name is the base.
  public string proto;
  public string uuid;
  public string label;
  public int cost;
  public bool isDeleteable = true;

  public Color color = Color.white;
  public float physicsSpeed = 1f;
  public float tightnessFactor = 1f;
  public float relativeMovementConstraint = 0.1f;
  public bool isFixedDuringSwipe = true;
  public float fingerPressStrength = 1f;
  public float refractionLevel = 1f;

  // Clip names under Resources/Sounds; empty keeps the current clip.
  public string soundMove;
  public string soundStart;
  public string soundStop;

  // Decoration
  public int childCount;
  public float childScale = 1f;
  public List<Color> childColors = new List<Color>();

  // Gallery slime: the decoration in each slot ("None" for an empty slot) and the colours of its
  // materials, decoColorCounts[i] colours for slot i, one after the other in decoMaterialColors.
  public List<string> decoNames = new List<string>();
  public List<int> decoColorCounts = new List<int>();
  public List<Color> decoMaterialColors = new List<Color>();

  // A decoration slot's runtime state: its materials and the children made from them.
  [NonSerialized]
  public Material[] childMaterials;
  [NonSerialized]
  public List<ChildSlime> children;

  private static Texture2D childTexture = null;

  /// <summary>
  /// Puts this decoration in the slimer's current slot, for the preview. With first the slime
  /// starts from no decorations.
  /// </summary>
  public void ApplyChildren(Slimer s, bool first)
  {
    if (first)
    {
      s.ClearDecorations();
    }
    ApplyChildrenTemp(s);
  }

  /// <summary>
  /// Puts this decoration in the slimer's current slot as its last entry, so that removing the
  /// last entry of decoData takes it away again.
  /// </summary>
  public void ApplyChildrenTemp(Slimer s)
  {
    s.SetDecoration(s.currentDecoIndex, CreateDecorationEntry());
  }

  /// <summary>
  /// Plays this slime's sounds on the slimer's move, start and stop sources.
  /// </summary>
  public void ApplyAudio(Slimer s)
  {
    s.SetSounds(soundMove, soundStart, soundStop);
  }

  internal SlimeData Clone()
  {
    SlimeData copy = (SlimeData)MemberwiseClone();
    copy.childColors = childColors == null ? new List<Color>() : new List<Color>(childColors);
    copy.decoNames = decoNames == null ? new List<string>() : new List<string>(decoNames);
    copy.decoColorCounts = decoColorCounts == null ? new List<int>() : new List<int>(decoColorCounts);
    copy.decoMaterialColors = decoMaterialColors == null ? new List<Color>() : new List<Color>(decoMaterialColors);
    copy.childMaterials = null;
    copy.children = null;
    return copy;
  }

  /// <summary>
  /// A slot entry: a copy with one material per child colour (null when the decoration has no
  /// colours) and no children yet.
  /// </summary>
  internal SlimeData CreateDecorationEntry()
  {
    SlimeData entry = Clone();
    if (childColors != null && childColors.Count > 0)
    {
      entry.childMaterials = new Material[childColors.Count];
      for (int i = 0; i < childColors.Count; i++)
      {
        entry.childMaterials[i] = CreateChildMaterial(childColors[i]);
      }
    }
    entry.children = new List<ChildSlime>();
    return entry;
  }

  internal static Material CreateChildMaterial(Color col)
  {
    Material mat = UnityEngine.Object.Instantiate(Resources.Load<Material>("Materials/SlimeChild"));
    mat.color = col;
    // The colour dialogs preview only the materials that have a texture.
    mat.mainTexture = ChildTexture;
    return mat;
  }

  /// <summary>
  /// A small white disc shared by every child material.
  /// </summary>
  private static Texture2D ChildTexture
  {
    get
    {
      if (childTexture == null)
      {
        const int SIZE = 8;
        childTexture = new Texture2D(SIZE, SIZE);
        childTexture.name = "SlimeChild";
        Color[] pixels = new Color[SIZE * SIZE];
        for (int y = 0; y < SIZE; y++)
        {
          for (int x = 0; x < SIZE; x++)
          {
            float dx = (x + 0.5f) / SIZE * 2f - 1f;
            float dy = (y + 0.5f) / SIZE * 2f - 1f;
            pixels[y * SIZE + x] = dx * dx + dy * dy <= 1f ? Color.white : Color.clear;
          }
        }
        childTexture.SetPixels(pixels);
        childTexture.Apply();
      }
      return childTexture;
    }
  }
}
