// Stand-in for RhinoCommon (Rhino's API): plug-in base class and plug-in registry.
// Rhino itself is a CAD host and is not rebuilt; this holds only what ZenviNia calls.
using System;
using System.Collections.Generic;

namespace Rhino.PlugIns
{
  public enum PlugInLoadTime { Disabled, AtStartup, WhenNeeded }
  public enum LoadReturnCode { Success = 1, ErrorShowDialog = 0 }
  public enum DescriptionType { Address, Email, Organization, UpdateUrl, WebSite, Website = WebSite, Icon }

  [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
  public sealed class PlugInDescriptionAttribute : Attribute
  {
    public PlugInDescriptionAttribute(DescriptionType descriptionType, string value) { DescriptionType = descriptionType; Value = value; }
    public DescriptionType DescriptionType { get; }
    public string Value { get; }
  }

  /// <summary>What the host knows of an installed plug-in.</summary>
  public class PlugInInfo
  {
    public PlugInInfo(Guid id, string version) { Id = id; Version = version; }
    public Guid Id { get; }
    public string Version { get; }
  }

  public abstract class PlugIn
  {
    static readonly Dictionary<Guid, PlugInInfo> installed = new Dictionary<Guid, PlugInInfo>();

    /// <summary>The host registers each plug-in it loads here.</summary>
    public static void RegisterPlugInInfo(PlugInInfo info) { installed[info.Id] = info; }
    public static PlugInInfo GetPlugInInfo(Guid pluginId) => installed.TryGetValue(pluginId, out var info) ? info : null;

    public virtual PlugInLoadTime LoadTime => PlugInLoadTime.WhenNeeded;
    protected virtual LoadReturnCode OnLoad(ref string errorMessage) => LoadReturnCode.Success;
    protected virtual void OnShutdown() { }
    protected virtual bool ShouldCallWriteDocument(Rhino.FileIO.FileWriteOptions options) => false;

    /// <summary>What Rhino does when it loads a plug-in: OnLoad, then its answer.</summary>
    public LoadReturnCode Load(ref string errorMessage) => OnLoad(ref errorMessage);
  }
}

namespace Rhino.FileIO
{
  public class FileWriteOptions
  {
  }
}
