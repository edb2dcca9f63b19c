// Stand-in for Grasshopper: the data wrappers ("goo") that flow between components.
namespace Grasshopper.Kernel.Types
{
  public interface IGH_Goo
  {
  }

  /// <summary>Goo that Grasshopper treats as geometry.</summary>
  public interface IGH_GeometricGoo : IGH_Goo
  {
  }

  /// <summary>Goo holding one value of T.</summary>
  public abstract class GH_Goo<T> : IGH_Goo
  {
    protected GH_Goo(T value) { Value = value; }
    public T Value { get; set; }
    public virtual string TypeName => typeof(T).Name;
    public override string ToString() => Value == null ? "Null " + TypeName : Value.ToString();
  }
}
