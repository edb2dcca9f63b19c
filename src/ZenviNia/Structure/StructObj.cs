/*
 * Base for every structural analysis entity: it holds an integer ID, name, label, comment, colour,
 * group number, status and two GUIDs, and exposes the identity members through IStructObj.
 * Subclasses pick a constructor that copies another entity or sets ID, name and colour, tokenize
 * definition text with getFields, and override the Rhino document hooks, which here only return
 * false or empty names. The serialization and Dispose members do nothing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Permissions;

using Rhino;
using Rhino.DocObjects;

namespace ZenviNia.Structure
{
   /// <summary>Structural Analysis model entity.</summary>
   public abstract class StructObj : IStructObj, ISerializable, IDisposable
   {
      #region Fields
      public bool Dummy { get { return IsDummy; } set { IsDummy = value; } }
      internal bool IsDummy = false;

      #region ID
      public int ID { get { return Identifier; } set { Identifier = value; } }
      internal int Identifier = 0;
      #endregion
      #region Name
      internal string Label = "";
      internal string Comment = "";
      public string Name { get { return ObjectName; } set { ObjectName = value; } }
      internal string ObjectName = "";
      #endregion
      #region Color
      /// <summary>The <see cref="Color"/> of the object.</summary>
      public Color Color { get { return ColorValue; } set { ColorValue = value; } }
      internal Color ColorValue = Color.Empty;
      #endregion
      #region Group
      /// <summary>The current group number the object belongs to.
      /// Defaults to 1.</summary>
      public int GroupID { get { return GroupNumber; } set { GroupNumber = value; } }
      internal int GroupNumber = 1;
      #endregion
      #region Status
      /// <summary>The current status of the object.</summary>
      public STATUS Status { get { return mStatus; } set { mStatus = value; } }
      private STATUS mStatus = STATUS.ACTIVE;
      #endregion
      #region Guid
      public Guid Guid { get { return mGuid; } set { mGuid = value; } }
      /// <summary>
      /// Each new object gets its own Guid and InstanceGuid; the copy constructors overwrite them,
      /// the IStructObj one only Guid and the StructObj one both.
      /// </summary>
      private Guid mGuid = Guid.NewGuid();
      internal Guid InstanceGuid = Guid.NewGuid();
      #endregion
      #endregion
      #region Constructors
      /// <summary>
      /// Copies only the four interface members; label, comment, colour, group, status and
      /// InstanceGuid keep their defaults.
      /// </summary>
      protected StructObj(IStructObj structObj)
      {
         Identifier = structObj.ID;
         ObjectName = structObj.Name;
         mGuid = structObj.Guid;
         IsDummy = structObj.Dummy;
      }
      /// <summary>
      /// A full copy including both GUIDs, so the copy and its source share the same Guid and
      /// InstanceGuid.
      /// </summary>
      protected StructObj(StructObj structObj)
      {
         Identifier = structObj.Identifier;
         ObjectName = structObj.ObjectName;
         mGuid = structObj.mGuid;
         IsDummy = structObj.IsDummy;
         Label = structObj.Label;
         Comment = structObj.Comment;
         ColorValue = structObj.ColorValue;
         Status = structObj.Status;
         GroupNumber = structObj.GroupNumber;
         InstanceGuid = structObj.InstanceGuid;
      }
      protected StructObj()
      {
      }
      #region constructors initialized with required properties
      protected StructObj(int ID, string name)
      : this()
      {
         Identifier = ID;
         // Forward and back slashes are both replaced with one string-table text; a null or empty
         // name leaves ObjectName as "".
         if (!string.IsNullOrEmpty(name))
            ObjectName = name.Replace("/", StringTable.hdl(8578)).Replace("\\", StringTable.hdl(8578));
      }
      protected StructObj(int ID)
         : this()
      {
         Identifier = ID;
      }

      protected StructObj(int ID, string name, Color color)
      : this(ID, name)
      {
         ColorValue = color;
      }
      #endregion
      /// <summary>Constructor</summary>
      /// <param name="info"><see cref="SerializationInfo"/></param>
      /// <param name="context"><see cref="StreamingContext"/></param>
      public StructObj(SerializationInfo info, StreamingContext context)
      {
      }

      [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
      public void GetObjectData(SerializationInfo info, StreamingContext context)
      {
      }
      #endregion
      #region ToString, Parse
      /// <summary>
      /// Returns null rather than an empty list when the tokenizer finds no tokens, which the Parse
      /// methods pass on as a null result.
      /// </summary>
      public static List<string> getFields(string strDef)
      {
         List<string> arrText = TextParsing.TokenizeCommandLine(strDef);
         if (arrText.Count < 1)
            return null;
         return arrText;
      }
      protected virtual void initFromFields(List<string> fields)
      {
      }
      #endregion  
      public void Dispose()
      {
      }
      #region DeleteObjFromDoc
      /// <summary>
      /// The base ignores removeHigher and forwards to the single-argument overload, which reports
      /// false.
      /// </summary>
      public virtual bool deleteObj(RhinoDoc doc, bool removeHigher)
      {
         return deleteObj(doc);
      }
      public virtual bool deleteObj(RhinoDoc doc)
      {
         return false;
      }
      #endregion
      public virtual string genName()
      {
         return "";
      }
      public virtual string genNamePref()
      {
         return "";
      }
      internal bool IsDeletable()
      {
         return false;
      }
      internal string GetKeyPrefix()
      {
         return StringTable.hdl(8630);
      }
      /// <summary>
      /// Sets the Rhino attribute name from genName, which is empty unless a subclass overrides it.
      /// </summary>
      internal void ApplyAttributes(ObjectAttributes attributes)
      {
         attributes.Name = genName();
      }
      public override string ToString()
      {
         // E.g. ID 5 with an empty name on a StructMaterialFabric gives "5xStructMaterialFabric",
         // and with name "S355" gives "5xS355".
         if (string.IsNullOrEmpty(Name))
            return Identifier.ToString() + "x" + GetType().Name;
         else
            return Identifier.ToString() + "x" + Name;
      }

      internal static double ParseLength(string value)
      {
         // A trailing x makes the number scaled by -0.001, e.g. "25x" gives -0.025; otherwise the
         // text is parsed as is. Either path throws FormatException on non-numeric text.
         if (value.EndsWith("x"))
            return -0.001 * Double.Parse(value.Substring(0, value.Length - 1), valleBex.CurrentNumberFormat);
         else
            return Double.Parse(value, valleBex.CurrentNumberFormat);
      }
      internal static string ObjectTag = StringTable.hdl(12232);
      /// <summary>
      /// Attribute bundle of low ID, name, group, colour, dummy flag and global id; the copy
      /// constructor carries over name, group, colour, low ID and dummy flag.
      /// </summary>
      public class StructAtts
      {
         public int LowID = 1;
         public string Name { get { return name; } set { name = value; } }
         private string name = "";
         public int mGroup = 1;
         internal Color Color2 = Color.Empty;
         public bool mDummy = false;
         public Guid mGlobalID = Guid.Empty;
         public StructAtts() { }
         public StructAtts(StructAtts atts)
         {
            Color2 = atts.Color2;
            name = atts.name;
            mGroup = atts.mGroup;
            LowID = atts.LowID;
            mDummy = atts.mDummy;
         }
         public StructAtts(int lowID, string name, int group, Color col, bool dummy)
         {
            LowID = lowID;
            this.name = name;
            mGroup = group;
            Color2 = col;
            mDummy = dummy;
         }
      }
      public enum STATUS { ACTIVE, EXTERNAL }
   }
   /// <summary>
   /// What the structure containers (StructureArray, BindListStructProp) read from an entry: its ID
   /// is its slot (1-based), the name is the lookup key, and Dummy marks a placeholder filling a gap.
   /// </summary>
   public interface IStructObj
   {
      int ID { get; set; }
      string Name { get; set; }
      Guid Guid { get; }
      bool Dummy { get; set; }
   }
}
