using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ZenviNia.STEP
{
	/// <summary>The header's FILE_NAME data of the file a database was read from.</summary>
	public class STEPFileInformation
	{
		public string OriginatingSystem { get; set; } = "";
		public STEPFileInformation() { }
	}

	/// <summary>
	/// The entities of one STEP file, stored by their instance number (StepId) and enumerated in
	/// that order.
	/// </summary>
	public class DatabaseSTEP<T> : IEnumerable<T> where T : STEPEntity
	{
		protected static readonly string gs_sLineFeed = "\n";
		internal SortedDictionary<int, T> mEntities = new SortedDictionary<int, T>();
		internal int mLastId = 0;
		internal List<string> mErrors = new List<string>();

		/// <summary>The folder of the file last written.</summary>
		public string FolderPath { get; set; } = "";
		public STEPFileInformation OriginatingFileInformation { get; set; }

		public DatabaseSTEP() { }

		/// <summary>
		/// The entity stored under an id, null when there is none. Setting stores the entity under
		/// that id (it takes the id as its StepId); setting null removes the entry.
		/// </summary>
		public virtual T this[int index]
		{
			get { return mEntities.TryGetValue(index, out T entity) ? entity : null; }
			set
			{
				if (value == null)
				{
					mEntities.Remove(index);
					return;
				}
				if (value.StepId != index && value.StepId > 0 && mEntities.TryGetValue(value.StepId, out T old) && old == value)
					mEntities.Remove(value.StepId);
				mEntities[index] = value;
				value.StepId = index;
				if (index > mLastId)
					mLastId = index;
			}
		}
		/// <summary>Stores the entity under the next free id.</summary>
		public void Add(T entity) { this[mLastId + 1] = entity; }
		/// <summary>Records a problem met while reading or writing; reading goes on.</summary>
		public void createError(string message)
		{
			mErrors.Add(message);
			valleBex.printMessage(message);
		}
		public IEnumerator<T> GetEnumerator() { return mEntities.Values.ToList().GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}
}
