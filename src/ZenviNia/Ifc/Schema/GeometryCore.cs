using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ZenviNia.STEP;

namespace ZenviNia.Ifc
{
	/// <summary>Comparing, rounding and numbering entities (the members the geometry calls on every entity).</summary>
	public abstract partial class BaseClassIfc
	{
		/// <summary>
		/// Whether e describes the same thing within tol: the same keyword and the same attributes,
		/// numbers within tol and linked entities equivalent in turn. Subclasses add what is not
		/// written among the attributes (styles, for items).
		/// </summary>
		internal virtual bool IsEquivalentTo(BaseClassIfc e, double tol) { return IsGeometricallyEqual(e, tol); }
		/// <summary>Whether e has the same shape within tol (the attributes alone, see IsEquivalentTo).</summary>
		internal virtual bool IsGeometricallyEqual(BaseClassIfc e, double tol)
		{
			return EquivalentAttributes(e, tol, new HashSet<Tuple<BaseClassIfc, BaseClassIfc>>());
		}
		bool EquivalentAttributes(BaseClassIfc e, double tol, HashSet<Tuple<BaseClassIfc, BaseClassIfc>> compared)
		{
			if (e == null)
				return false;
			if (ReferenceEquals(e, this) || !compared.Add(Tuple.Create(this, e)))
				return true;
			if (e.GetType() != GetType())
				return false;
			ReleaseVersion release = ModelContext == null ? ReleaseVersion.IFC4X3 : ModelContext.Release;
			List<string> a = ParserSTEP.SplitLineFields(TrimComma(BuildStringSTEP(release))), b = ParserSTEP.SplitLineFields(TrimComma(e.BuildStringSTEP(release)));
			if (a.Count != b.Count)
				return false;
			for (int i = 0; i < a.Count; i++)
				if (!EquivalentField(a[i], e, b[i], tol, compared))
					return false;
			return true;
		}
		static string TrimComma(string s) { return s.StartsWith(",") ? s.Substring(1) : s; }
		bool EquivalentField(string a, BaseClassIfc other, string b, double tol, HashSet<Tuple<BaseClassIfc, BaseClassIfc>> compared)
		{
			a = a.Trim();
			b = b.Trim();
			if (a == b && !a.Contains('#'))
				return true;
			if (a.StartsWith("#") && b.StartsWith("#"))
			{
				BaseClassIfc ea = ModelContext?[int.Parse(a.Substring(1), CultureInfo.InvariantCulture)];
				BaseClassIfc eb = other.ModelContext?[int.Parse(b.Substring(1), CultureInfo.InvariantCulture)];
				if (ea == null || eb == null)
					return ea == eb && a == b;
				return ea.EquivalentAttributes(eb, tol, compared);
			}
			if (a.StartsWith("(") && b.StartsWith("("))
			{
				List<string> la = ParserSTEP.SplitLineFields(a.Substring(1, a.Length - 2)), lb = ParserSTEP.SplitLineFields(b.Substring(1, b.Length - 2));
				if (la.Count != lb.Count)
					return false;
				for (int i = 0; i < la.Count; i++)
					if (!EquivalentField(la[i], other, lb[i], tol, compared))
						return false;
				return true;
			}
			int oa = a.IndexOf('('), ob = b.IndexOf('(');
			if (oa > 0 && ob > 0 && a.EndsWith(")") && b.EndsWith(")"))
				return a.Substring(0, oa) == b.Substring(0, ob) && EquivalentField(a.Substring(oa), other, b.Substring(ob), tol, compared);
			if (double.TryParse(a, NumberStyles.Float, CultureInfo.InvariantCulture, out double da) && double.TryParse(b, NumberStyles.Float, CultureInfo.InvariantCulture, out double db))
				return Math.Abs(da - db) <= tol;
			return a == b;
		}
		/// <summary>Orders entities by their StepId (subclasses order by what they are made of).</summary>
		internal virtual int compareTo(BaseClassIfc other) { return other == null ? 1 : StepId.CompareTo(other.StepId); }
		/// <summary>Rounds the entity's dimensions to a number of decimals; entities without any keep theirs.</summary>
		public virtual void roundDimensions(int digits) { }
		/// <summary>Improves what the entity's defaults allow, with the model's tolerances; most entities have nothing to improve.</summary>
		internal virtual void ImproveWithDefaults() { }
		/// <summary>The highest StepId among the entity and what was written for it after it (its own when it has no parts).</summary>
		internal virtual int LastStepId() { return StepId; }
		/// <summary>The namespace of the model's ifcXML.</summary>
		internal string mXmlNamespace { get { return ModelContext == null ? "" : ModelContext.mXmlNamespace; } }
	}

	public partial class DatabaseIfc
	{
		bool mDisposed = false;
		/// <summary>Takes every entity out of the model; entities then keep no inverse attributes of their own.</summary>
		public void Dispose()
		{
			mDisposed = true;
			foreach (BaseClassIfc entity in this)
				entity.Dispose(false);
			mEntities.Clear();
		}
		/// <summary>Whether the model was disposed.</summary>
		public bool IsDisposed() { return mDisposed; }
	}

	/// <summary>Identical geometry met while duplicating, by its STEP text (one set of lookups per options).</summary>
	public class DuplicateCache
	{
		internal Dictionary<string, IfcPolyline> Polylines = new Dictionary<string, IfcPolyline>();
		internal Dictionary<string, IfcPolyLoop> PolyLookup = new Dictionary<string, IfcPolyLoop>();
		internal Dictionary<string, IfcConnectedFaceSet> CfsSet = new Dictionary<string, IfcConnectedFaceSet>();
		internal Dictionary<string, IfcFace> FacetedBrepStepFace = new Dictionary<string, IfcFace>();
		internal Dictionary<string, IfcProfileDef> normalisedProfiles = new Dictionary<string, IfcProfileDef>();
	}
	public partial class DuplicateOptions
	{
		DuplicateCache mCache;
		/// <summary>The lookups of identical geometry that CommonGeometry uses.</summary>
		public DuplicateCache Cache { get { return mCache ?? (mCache = new DuplicateCache()); } }
	}

	/// <summary>Keywords of IFC4 entities that the reading code compares with.</summary>
	internal static class IFC4
	{
		internal static class IfcAdvancedFace { internal const string mStepName = "IFCADVANCEDFACE"; }
	}
}
