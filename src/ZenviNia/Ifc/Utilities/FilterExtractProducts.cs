/*
 * Walks a tree of IFC products from one starting product, tests each product of type T against the
 * filter delegates, and records any that none accepts. Contained elements of spatial elements are
 * always visited, while decomposition and nesting are followed only as the options allow.
 */
using System.Collections.Generic;
using System.Linq;

namespace ZenviNia.Ifc.Utilities
{
    public class FilterExtractProducts<T> : FilterExtract<T> where T : IfcProduct
    {
        public FilterExtractProducts(FilterDelegate<T> extractDelegate, OptionsExtract options) : base(extractDelegate, options) { }
        public FilterExtractProducts(List<FilterDelegate<T>> delegates, OptionsExtract options) : base(delegates, options) { }

        /// <summary>
        /// The walk runs first, and each delegate's filteredObjects list is then read back in
        /// delegate order.
        /// </summary>
        internal override List<FilteredObjects<T>> CollectObjects(IfcProduct product, ref List<T> unpopulated) { GetObject(product, ref unpopulated); return mDelegates.ConvertAll(x => x.filteredObjects); }
        private void GetObject(IfcProduct product, ref List<T> unpopulated)
        {
            T obj = product as T;
            if (obj != null)
            {
                bool accept = false;
                foreach (FilterDelegate<T> del in mDelegates)
                {
                    if (del.Evaluate(obj))
                    {
                        accept = true;
                        // Without MultipleAcceptance, the first accepting delegate ends
                        // evaluation, so later delegates never see this object.
                        if (!mOptions.MultipleAcceptance)
                            break;
                    }
                }
                // When unpopulated is null, objects that no delegate accepts are simply dropped.
                if (!accept && unpopulated != null)
                    unpopulated.Add(obj);
            }
            IfcSpatialElement spatial = product as IfcSpatialElement;
            if (spatial != null)
            {
                foreach (IfcProduct p in spatial.ContainsElements.SelectMany(x => x.RelatedElements))
                    GetObject(p, ref unpopulated);
                // RecurseSubSpatials only decides whether decomposed and nested children of a
                // spatial element are visited.
                if (!mOptions.RecurseSubSpatials)
                    return;
            }
            else if (product is IfcElement && !mOptions.RecurseSubElements)
                return;

            foreach (IfcProduct p in product.mIsDecomposedBy.SelectMany(x => x.RelatedObjects).OfType<IfcProduct>())
                GetObject(p, ref unpopulated);
            foreach (IfcProduct p in product.IsNestedBy.SelectMany(x => x.RelatedObjects).OfType<IfcProduct>())
                GetObject(p, ref unpopulated);
        }
    }
}
