/// <summary>
/// A slime in the gallery: the name it is saved under (SlimeStorage), its uuid and label.
/// Slimes that cannot be deleted are kept when a quest saves the same uuid again.
/// </summary>
public class SlimeUIElement
{
  public string slimeName;
  public string uuid;
  public string label;
  public int cost;

  private bool isDeleteable;
  public bool IsDeleteable { get { return isDeleteable; } }

  public SlimeUIElement(SlimeData data)
  {
    slimeName = data.name;
    uuid = data.uuid;
    label = data.label;
    cost = data.cost;
    isDeleteable = data.isDeleteable;
  }
}
