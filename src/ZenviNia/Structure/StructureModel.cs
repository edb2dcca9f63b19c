/*
 * Holds the geometric settings of one structural model, namely a length tolerance, a 5° angle
 * tolerance in radians and the cosine of 1°, plus unit scale factors and a sequential model id.
 * ModelDictionaries caches the IFC objects made during an export so repeated materials and types
 * are shared.
 */
using System;
using System.Collections.Generic;

using ZenviNia.Ifc;

namespace ZenviNia.Structure
{
   public class StructureModel
   {
      internal double CosineOfDegree;
      internal double Tolerance;
      internal double AngleTolerance;
      internal ulong ModelId;
      private static ulong msIndex = 0;
      internal ScaleFactors Scale;

      internal StructureModel(double t)
      {
         // cos(π/180) ≈ 0.99985, the cosine of one degree.
         CosineOfDegree = Math.Cos(Math.PI / 180);
         Tolerance = t;
         AngleTolerance = 5 * Math.PI / 180;
         // Ids come from a static counter starting at 0, so the first model gets 0, the next 1,
         // and so on for the life of the process.
         ModelId = msIndex++;
         Scale = new ScaleFactors();
      }
      #region ScaleFactors
      /// <summary>
      /// Every factor starts at 1, leaving lengths, forces, moments, stresses and times unscaled
      /// until set.
      /// </summary>
      public class ScaleFactors
      {
         internal double LengthFactor { get { return mLength; } set { mLength = value; } }
         private double mLength = 1;
         internal double ForceFactor { get { return mForce; } set { mForce = value; } }
         private double mForce = 1;
         internal double MomentFactor { get { return mMoment; } set { mMoment = value; } }
         private double mMoment = 1;
         internal double StressFactor { get { return mStress; } set { mStress = value; } }
         private double mStress = 1;
         internal double TimeFactor { get { return mTime; } set { mTime = value; } }
         private double mTime = 1;
         public ScaleFactors()
         {
         }
      }
      #endregion
      internal class ModelDictionaries
      {
         /// <summary>
         /// Keyed by material name and both filled and read by StructMaterial.ToIfcMaterial; the
         /// other maps are keyed by integer.
         /// </summary>
         internal Dictionary<string, IfcMaterial> MaterialsByName = new Dictionary<string, IfcMaterial>();
         internal Dictionary<int, IfcMaterialProfileSet> MaterialProfileSets = new Dictionary<int, IfcMaterialProfileSet>();
         internal Dictionary<int, IfcMaterialProfile> MaterialProfiles = new Dictionary<int, IfcMaterialProfile>();

         internal Dictionary<int, IfcSlabType> SlabTypes = new Dictionary<int, IfcSlabType>();
         internal Dictionary<int, IfcWallType> WallTypes = new Dictionary<int, IfcWallType>();
         internal Dictionary<int, IfcColumnType> ColumnTypes = new Dictionary<int, IfcColumnType>();
         internal Dictionary<int, IfcBeamType> BeamTypes = new Dictionary<int, IfcBeamType>();
         internal Dictionary<int, IfcMemberType> MemberTypes = new Dictionary<int, IfcMemberType>();
         internal Dictionary<int, IfcGroup> Groups = new Dictionary<int, IfcGroup>();
      }
   }
}
