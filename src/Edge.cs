/// <summary>
/// Undirected edge between two vertices, shared by up to two faces. Its key depends only on the two
/// vertex indices, so either direction maps to the same entry in the graph's edge dictionary.
/// </summary>
internal class Edge
{
  internal Face Face;
  internal Face AdjacentFace;
  internal Vertex2 Start;
  internal Vertex2 End;
  internal string Key { get { return mKey; } private set { mKey = value; } }
  private string mKey = "";

  internal Edge(Face face, Vertex2 start, Vertex2 end)
  {
    this.Face = face;
    this.Start = start;
    this.End = end;
    int f = 0;
    int t = 0;
    Key = GetKey(this.Start, this.End, ref f, ref t);
    // Registering under the key replaces any edge already stored there.
    if (face != null && face.graph != null)
      face.graph.Edges[Key] = this;
  }
  public override string ToString()
  {
    return Key;
  }
  internal void AddToRhino(Rhino.RhinoDoc doc)
  {
    doc.Objects.AddLine(this.Start.Point, this.End.Point);
  }
  internal void AddFace(Face other)
  {
    if (this.Face == null)
    {
      this.Face = other;
      return;
    }
    else if (this.AdjacentFace == null)
      this.AdjacentFace = other;
    else
      this.Face = null;
  }
  internal static string GetKey(Vertex2 start, Vertex2 end)
  {
    int i = 0;
    int j = 0;
    return GetKey(start, end, ref i, ref j);
  }
  /// <summary>
  /// The smaller index goes first. For start 7 and end 3, fi is 3, ti is 7 and the key is "(3 7".
  /// Equal indices give an empty key.
  /// </summary>
  internal static string GetKey(Vertex2 start, Vertex2 end, ref int fi, ref int ti)
  {
    fi = start.Index >= end.Index ? end.Index : start.Index;
    ti = fi == start.Index ? end.Index : start.Index;
    if (fi == ti)
      return "";
    return "(" + fi.ToString() + " " + ti.ToString();
  }
}
