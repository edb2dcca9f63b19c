/// <summary>
/// Pairs an index with a point. Edge keys and loop indices are built from the index alone, and its
/// public setter lets that index change after creation.
/// </summary>
internal class Vertex2
{
  private int mIndex;
  internal int Index { get { return mIndex; } set { mIndex = value; } }
  internal Rhino.Geometry.Point3d Point { get { return mPoint; } private set { mPoint = value; } }
  private Rhino.Geometry.Point3d mPoint = Rhino.Geometry.Point3d.Origin;

  internal Vertex2(int index, Rhino.Geometry.Point3d point)
  {
    Index = index;
    Point = point;
  }
  public override string ToString()
  {
    return Index.ToString() + StringTable.hdl(10116) + Point.ToString();
  }
}
