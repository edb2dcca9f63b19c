/*
 * Runs caller-supplied predicates over a tree of spatial elements and groups the accepted elements
 * per predicate. Extract checks the license and then hands off to CollectObjects.
 * SpatialElementFilter visits the given element and, when RecurseSubSpatials is set, its
 * decomposed and nested spatial children depth-first. Each FilterDelegate collects its own matches
 * in its FilteredObjects, and CollectObjects returns those collections. Elements that no predicate
 * accepted go to the optional excluded list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using ZenviNia.Ifc;
using ZenviNia.Ifc.Utilities;

namespace ZenviNia.Ifc
{
	namespace Utilities
	{
		public class OptionsExtract
		{
			private bool mRecurseSubElements = true;
			public bool RecurseSubElements
			{
				get { return mRecurseSubElements; }
				set { mRecurseSubElements = value; }
			}
			private bool mRecurseSubSpatials = true;
			public bool RecurseSubSpatials
			{
				get { return mRecurseSubSpatials; }
				set { mRecurseSubSpatials = value; }
			}
			private bool mMultipleAcceptance = false;
			public bool MultipleAcceptance
			{
				get { return mMultipleAcceptance; }
				set { mMultipleAcceptance = value; }
			}
		}
		public abstract class FilterExtract<T> where T : IfcProduct
		{
			/// <summary>
			/// Filters built without options get MultipleAcceptance on, unlike a fresh
			/// OptionsExtract, where it defaults to false.
			/// </summary>
			protected OptionsExtract mOptions = new OptionsExtract() { MultipleAcceptance = true, RecurseSubElements = true, RecurseSubSpatials = true };
			protected List<FilterDelegate<T>> mDelegates = new List<FilterDelegate<T>>();
			protected FilterExtract(FilterDelegate<T> extractDelegate)
			{
				mDelegates.Add(extractDelegate);
			}
			protected FilterExtract(FilterDelegate<T> extractDelegate, OptionsExtract options)
			{
				mDelegates.Add(extractDelegate);
				// A null options argument keeps the defaults set on mOptions above.
				if(options != null)
					mOptions = options;
			}
			protected FilterExtract(IList<FilterDelegate<T>> delegates, OptionsExtract options)
			{
				mDelegates.AddRange(delegates);
				if(options != null)
					mOptions = options;
			}
			public List<FilteredObjects<T>> Extract(IfcProduct obj, ref List<T> excludedObjects)
			{
				string err = "";
				// Any status other than Licensed stops extraction. Failed throws the checker's
				// message alone, and every other state adds string-table text and the log file
				// path.
				LicenseChecker.LicenseStatus status = LicenseChecker.Instance.GetLicenseStatus(ref err);
				if (status != LicenseChecker.LicenseStatus.Licensed)
				{
					if (status == LicenseChecker.LicenseStatus.Failed)
						throw new Exception(err);
					throw new Exception(err + StringTable.hdl(72714) + AppInfo.LogFilePath + StringTable.hdl(73422));
				}
				return CollectObjects(obj, ref excludedObjects);
			}
			internal abstract List<FilteredObjects<T>> CollectObjects(IfcProduct obj, ref List<T> excludedObjects);
		}
		public class FilterDelegate<T> where T : IfcProduct
		{
			Func<T, bool> extractFunc;
			/// <summary>
			/// Evaluate only appends here, so a delegate reused across Extract calls keeps its
			/// earlier matches alongside the new ones.
			/// </summary>
			internal FilteredObjects<T> filteredObjects = new FilteredObjects<T>("");
			public FilterDelegate(string description, Func<T, bool> extractDelegate)
			{
				extractFunc = extractDelegate;
				filteredObjects.Description = description;
			}
			internal bool Evaluate(T obj)
			{
				if (extractFunc(obj))
				{
					filteredObjects.Objects.Add(obj);
					return true;
				}
				return false;
			}
		}
		public class FilteredObjects<T> where T : IfcProduct
		{
			string mDescription;
			public string Description
			{
				get { return mDescription; }
				set { mDescription = value; }
			}
			public List<T> Objects = new List<T>();
			internal FilteredObjects(string description)
			{
				Description = description;
			}
		}
	}
}

internal class SpatialElementFilter : FilterExtract<IfcSpatialElement>
{
	internal SpatialElementFilter(FilterDelegate<IfcSpatialElement> extractDelegate) : base(extractDelegate)
	{
	}
	internal SpatialElementFilter(FilterDelegate<IfcSpatialElement> extractDelegate, OptionsExtract options) : base(extractDelegate, options)
	{
	}
	internal SpatialElementFilter(List<FilterDelegate<IfcSpatialElement>> delegates, OptionsExtract options) : base(delegates, options)
	{
	}
	internal override List<FilteredObjects<IfcSpatialElement>> CollectObjects(IfcProduct obj, ref List<IfcSpatialElement> excludedObjects)
	{
		IfcSpatialElement spatial = obj as IfcSpatialElement;
		if (spatial != null)
			privateExtractSpatial(spatial, ref excludedObjects);
		// Returns one collection per delegate, in the order the delegates were added. If obj is
		// not a spatial element, nothing is evaluated and the lists come back as they were.
		return mDelegates.ConvertAll<FilteredObjects<IfcSpatialElement>>(m => m.filteredObjects);
	}
	private void privateExtractSpatial(IfcSpatialElement sp, ref List<IfcSpatialElement> excludedObjects)
	{
		bool use = false;
		foreach (FilterDelegate<IfcSpatialElement> item in mDelegates)
		{
			// Each accepting delegate records the element itself. If delegates A and B both accept
			// and MultipleAcceptance is on, the element lands in both lists. With it off, the
			// element lands only in A's list and B is never evaluated.
			if (item.Evaluate(sp))
			{
				use = true;
				if (!mOptions.MultipleAcceptance)
					break;
			}
		}
		if (!use)
		{
			// An element counts as excluded only when no delegate accepted it; a null list just
			// skips this bookkeeping.
			if (excludedObjects != null)
				excludedObjects.Add(sp);
		}
		// Children are visited whether or not their parent was accepted, so an excluded parent can
		// still have accepted children.
		if (mOptions.RecurseSubSpatials)
		{
			// Both decomposition and nesting relations are followed; OfType skips related objects
			// that are not spatial elements.
			foreach (IfcSpatialElement sps in sp.mIsDecomposedBy.SelectMany(rel => rel.RelatedObjects).OfType<IfcSpatialElement>())
				privateExtractSpatial(sps, ref excludedObjects);
			foreach (IfcSpatialElement sps in sp.IsNestedBy.SelectMany(rel => rel.RelatedObjects).OfType<IfcSpatialElement>())
				privateExtractSpatial(sps, ref excludedObjects);
		}
	}
}
