using System.Collections.Generic;

internal class Face
{
  internal FaceGraph graph;
  internal int index;
  internal Rhino.Geometry.Vector3d normal = Rhino.Geometry.Vector3d.Unset;
  internal List<FaceLoop> loops = new List<FaceLoop>();
  internal List<Face> children = new List<Face>();

  internal Face(FaceGraph graph, int index, Rhino.Geometry.Vector3d normal)
  {
    // A null graph leaves the face unregistered and its graph field null.
    if (graph != null)
    {
      // Overwrites any face already stored at this index.
      graph.Faces[index] = this;
      this.graph = graph;
    }
    this.index = index;
    this.normal = normal;
  }
  public override string ToString()
  {
    return index.ToString() + (this.loops.Count == 1 ? ": " + string.Join(" ", this.loops[0].vertexIndices) : "");
  }
  /// <summary>
  /// Adds this face and its direct children only, not deeper levels; only this face is marked in
  /// done.
  /// </summary>
  internal List<int> GetDescendantFaceIndices(FaceGraph graph, HashSet<int> done)
  {
    List<int> list = new List<int>();
    list.Add(this.index);
    done.Add(index);
    foreach (FaceLoop loop in this.loops)
    {
      foreach (Edge edge in loop.edges)
      {
        // Keeps the first edge or vertex stored under a key and never replaces it.
        if (graph.Edges.ContainsKey(edge.Key) == false)
          graph.Edges.Add(edge.Key, edge);
        if (graph.Vertices.ContainsKey(edge.start.Index) == false)
          graph.Vertices.Add(edge.start.Index, edge.start);
        if (graph.Vertices.ContainsKey(edge.end.Index) == false)
          graph.Vertices.Add(edge.end.Index, edge.end);
      }
    }
    foreach (Face child in this.children)
    {
      if (!done.Contains(child.index))
        list.Add(child.index);
    }
    return list;
  }
}
