// Stand-in for Karamba3D's Grasshopper side: the wrappers ("goo") in which Karamba's objects travel
// between components. The model travels as geometry.
using Grasshopper.Kernel.Types;

namespace Karamba.GHopper.Geometry
{
  /// <summary>Goo of Karamba's that Grasshopper handles as geometry.</summary>
  public abstract class GH_GeometryGoo<T> : GH_Goo<T>, IGH_GeometricGoo
  {
    protected GH_GeometryGoo(T value) : base(value) { }
  }
}

namespace Karamba.GHopper.Models
{
  public class GH_Model : Geometry.GH_GeometryGoo<Karamba.Models.Model>
  {
    public GH_Model(Karamba.Models.Model model) : base(model) { }
  }
}

namespace Karamba.GHopper.Elements
{
  public class GH_Element : GH_Goo<Karamba.Elements.BuilderElement>
  {
    public GH_Element(Karamba.Elements.BuilderElement element) : base(element) { }
  }
}

namespace Karamba.GHopper.Supports
{
  public class GH_Support : GH_Goo<Karamba.Supports.Support>
  {
    public GH_Support(Karamba.Supports.Support support) : base(support) { }
  }
}

namespace Karamba.GHopper.Loads
{
  public class GH_Load : GH_Goo<Karamba.Loads.Load>
  {
    public GH_Load(Karamba.Loads.Load load) : base(load) { }
  }
}

namespace Karamba.GHopper.CrossSections
{
  public class GH_CrossSection : GH_Goo<Karamba.CrossSections.CroSec>
  {
    public GH_CrossSection(Karamba.CrossSections.CroSec crosec) : base(crosec) { }
  }
}

namespace Karamba.GHopper.Materials
{
  public class GH_FemMaterial : GH_Goo<Karamba.Materials.FemMaterial>
  {
    public GH_FemMaterial(Karamba.Materials.FemMaterial material) : base(material) { }
  }
}

namespace Karamba.GHopper.Joints
{
  public class GH_Joint : GH_Goo<Karamba.Joints.Joint>
  {
    public GH_Joint(Karamba.Joints.Joint joint) : base(joint) { }
  }
}
