internal class OrientedEdge
{
  internal Edge edge;
  internal bool reversed;

  internal OrientedEdge(Edge edge, bool reversed)
  {
    this.edge = edge;
    this.reversed = reversed;
  }
  /// <summary>
  /// The reversed flag swaps the ends without changing the shared edge.
  /// </summary>
  internal Vertex2 Start { get { return reversed ? edge.end : edge.start; } }
  internal Vertex2 End { get { return reversed ? edge.start : edge.end; } }

  public override string ToString()
  {
    return StringTable.hdl(10118) + Start.Index.ToString() + StringTable.hdl(10128) + End.Index.ToString() + StringTable.hdl(10128) + edge.ToString();
  }
}
