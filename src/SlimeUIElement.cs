/// <summary>
/// A slime in the gallery: the name it is saved under (SlimeStorage) and its uuid.
/// Slimes that cannot be deleted are kept when a quest saves the same uuid again.
/// </summary>
public class SlimeUIElement
{
  public string slimeName;
  public string uuid;
  public int cost;

  private bool isDeleteable;
  public bool IsDeleteable { get { return isDeleteable; } }

  public SlimeUIElement(SlimeData data)
  {
    slimeName = data.name;
    uuid = data.uuid;
    cost = data.cost;
    isDeleteable = data.isDeleteable;
  }
}
