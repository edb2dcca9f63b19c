/*
 * Pairs a mesh face with a plane; both fields start Unset until the constructor sets them.
 */
using Rhino;
using Rhino.Geometry;

using ZenviNia.Geometry;

class MeshFaceFrame
{ internal MeshFace Face = MeshFace.Unset;

    internal Plane Frame = Plane.Unset;
    internal MeshFaceFrame(MeshFace FACE, Plane PLN)
    {
        Face = FACE;
        Frame = PLN;
    }
}
