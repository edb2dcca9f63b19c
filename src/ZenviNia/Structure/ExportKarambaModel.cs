/*
 * Holds export settings as three boolean flags, and a model container of seven public object lists
 * that each start empty, so callers can add to them without null checks.
 */
using System.Collections.Generic;

namespace ZenviNia.Structure
{
    public class ExportOptions
    {
        public bool GenerateVerticalColumns { get; set; } = false;
        public bool IFC4 { get; set; } = true;
        public bool Compliant { get; set; } = true;
    }
    public class telviRaModel
    {
        /// <summary>
        /// Typed as object, so any value can be added and readers must cast.
        /// </summary>
        public List<object> mPoints = new List<object>();
        public List<object> mElements = new List<object>();
        public List<object> mSupports = new List<object>();
        public List<object> mLoads = new List<object>();
        public List<object> mSections = new List<object>();
        public List<object> mMaterials = new List<object>();
        public List<object> mJoints = new List<object>();
        public telviRaModel() { }
    }
}
