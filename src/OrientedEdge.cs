/// <summary>
/// An edge used in one direction. When Orientation is true, Start and End swap the underlying
/// edge's vertices, while the shared Edge and its key stay unchanged.
/// </summary>
internal class OrientedEdge
{
  internal Edge Edge;
  internal bool Orientation;

  internal OrientedEdge(Edge edge, bool reversed)
  {
    this.Edge = edge;
    this.Orientation = reversed;
  }
  internal Vertex2 Start { get { return Orientation ? Edge.End : Edge.Start; } }
  internal Vertex2 End { get { return Orientation ? Edge.Start : Edge.End; } }

  public override string ToString()
  {
    return StringTable.hdl(10118) + Start.Index.ToString() + StringTable.hdl(10128) + End.Index.ToString() + StringTable.hdl(10128) + Edge.ToString();
  }
}
