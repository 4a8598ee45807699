using UnityEngine;

/// <summary>
/// One decoration child on the slime: its object, and the vertex of Slimer.vecData it sits on.
/// </summary>
public class ChildSlime
{
  public GameObject go;
  public int v;

  public ChildSlime(GameObject go, int v)
  {
    this.go = go;
    this.v = v;
  }
}
