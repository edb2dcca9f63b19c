/*
 * Builds the face node of a face graph. It is registered under its index and holds boundary loops
 * and neighbouring faces. segFinder copies the face's edges and vertices into the graph and lists
 * the neighbours still to visit.
 */
using System.Collections.Generic;

internal class Face
{
  internal FaceGraph graph;
  internal int StepId;
  internal Rhino.Geometry.Vector3d Normal = Rhino.Geometry.Vector3d.Unset;
  internal List<FaceLoop> Loops = new List<FaceLoop>();
  internal List<Face> AdjacentFaces = new List<Face>();

  internal Face(FaceGraph graph, int index, Rhino.Geometry.Vector3d normal)
  {
    if (graph != null)
    {
      graph.Faces[index] = this;
      this.graph = graph;
    }
    this.StepId = index;
    this.Normal = normal;
  }
  public override string ToString()
  {
    return StepId.ToString() + (this.Loops.Count == 1 ? ": " + string.Join(" ", this.Loops[0].CoordIndices) : "");
  }
  /// <summary>
  /// Adds this face to done and returns its own index, then the indices of adjacent faces not yet
  /// in done. Only this face is marked, so one neighbour can appear in several returned lists until
  /// it is processed itself.
  /// </summary>
  internal List<int> segFinder(FaceGraph graph, HashSet<int> done)
  {
    List<int> list = new List<int>();
    list.Add(this.StepId);
    done.Add(StepId);
    foreach (FaceLoop loop in this.Loops)
    {
      foreach (Edge edge in loop.Edges)
      {
        if (graph.Edges.ContainsKey(edge.Key) == false)
          graph.Edges.Add(edge.Key, edge);
        if (graph.Vertices.ContainsKey(edge.Start.Index) == false)
          graph.Vertices.Add(edge.Start.Index, edge.Start);
        if (graph.Vertices.ContainsKey(edge.End.Index) == false)
          graph.Vertices.Add(edge.End.Index, edge.End);
      }
    }
    foreach (Face child in this.AdjacentFaces)
    {
      if (!done.Contains(child.StepId))
        list.Add(child.StepId);
    }
    return list;
  }
}
