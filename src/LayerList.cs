using System;
using Rhino.DocObjects;
using System.Collections.Generic;

class LayerList : List<Layer> {
	internal LayerList() {
		this.Capacity = 64;
	}
	internal LayerList(Layer [] v) {
		this.Capacity = 64;
		for (int i = 0; i < v.Length; i++)
			this.Add(v[i]);
	}

	internal void SortByName() {
		this.Sort(LayerNameCompare);
	}
	/// <summary>
	/// Names sort in ascending order using culture-sensitive comparison.
	/// </summary>
	private static int LayerNameCompare(Layer x, Layer y) {
		return string.Compare(x.Name, y.Name);
	}
}
