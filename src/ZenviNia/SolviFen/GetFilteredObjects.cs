using System;
using System.Collections.Generic;
using Rhino.Input.Custom;
using Rhino.DocObjects;
using Rhino.Geometry;
namespace ZenviNia.SolviFen {
    /// <summary>
	/// GetFilteredObjects is a get class that allows you to add a geometry filter
	/// </summary>
	public class GetFilteredObjects : GetObject {
		/// <summary>
		/// Keys and values are both the object id; only the keys are checked, so this acts as a set
		/// of accepted ids.
		/// </summary>
		private Dictionary<Guid, Guid> mAcceptedObjects = new Dictionary<Guid, Guid>();
		/// <summary>
		/// Initializes a new instance of the GetFilteredObjects class.
		/// </summary>
		public GetFilteredObjects(IEnumerable<Guid> acceptedeObjects) {
			// Duplicate ids overwrite the same entry instead of throwing, so the input may repeat
			// ids.
			foreach (Guid id in acceptedeObjects)
				mAcceptedObjects[id] = id;
		}

		/// <summary>
		/// A user-written callback function that can inspect an object and decide if it can be picked.
		/// </summary>
		/// <param name="rhObject">Candidate object.</param>
		/// <param name="geometry">Candidate geometry.</param>
		/// <param name="componentIndex">Candidate subobject component index.</param>
		/// <returns>true to pick the candidate, false to disregard it.</returns>
		/// <remarks>This function will be called for every selectable object in the document. Overrides should be fast.</remarks>
		public override bool CustomGeometryFilter(RhinoObject rhObject, GeometryBase geometry, ComponentIndex componentIndex) {
			// Only the owning object's id is tested, so every subobject component of an accepted
			// object passes too.
			return mAcceptedObjects.ContainsKey(rhObject.Id);
		}
	}
}
