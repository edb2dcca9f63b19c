/*
 * Keeps structure objects in a sparse array where slot i holds the object whose ID is i. m_Length
 * is the highest usable ID, and Add never writes slot 0. Add stores by ID and grows the array to
 * about 115 percent of the ID when it does not fit. Removal nulls a slot, so Count, Last,
 * enumeration and GetAll skip empty slots. Name lookup uses the BuildNameIndex dictionary, then
 * the last match, then an exact scan, while the string indexer always scans ignoring case.
 * StructureArrayAdvanced adds creation of missing objects by ID or name.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ZenviNia.Structure
{
    public class StructureArray<T> : IEnumerable<T>, IStructureArray where T : class, IStructObj, IDisposable, new()
    {
        /// <summary>
        /// The array length is always m_Length + 1 so that ID m_Length can be indexed directly.
        /// </summary>
        private T[] m_Array = new T[0];
        private Int32 m_Length, m_MaxLength;
        /// <summary>
        /// This initializer runs before every constructor body, and the constructors that take a
        /// model then overwrite it.
        /// </summary>
        private StructureModel mStructureModel = global::ModelHost.Model;
        /// <summary>
        /// A negative size is clamped to 0, which leaves a one-slot array.
        /// </summary>
        public StructureArray(Int32 initSize)
        {
            m_Length = Math.Max(0, initSize);
            m_Array = new T[m_Length + 1];
        }
        internal StructureArray(StructureModel model)
        {
            mStructureModel = model;
            m_Length = 0;
            m_Array = new T[1];
        }
        public StructureArray(StructureModel model, Int32 initSize)
        {
            mStructureModel = model;
            m_Length = Math.Max(0, initSize);
            m_Array = new T[m_Length + 1];
        }
        public T this[Int32 index]
        {
            get { return getByID(index); }
            // The setter ignores the index and stores the value at its own ID.
            set { Add(value); }
        }
        /// <summary>
        /// The getter returns the lowest-ID match, comparing names without regard to case, or null
        /// if nothing matches.
        /// </summary>
        public T this[string name]
        {
            get
            {
                for (int i = 1; i <= m_Length; i++)
                {
                    T val = m_Array[i];
                    if (val != null && string.Compare(val.Name, name, true) == 0)
                        return val;
                }
                return default(T);
            }
            // For each matching object the setter calls Add(value), which stores value at value's
            // own ID rather than at the matched slot.
            set
            {
                for (int i = 1; i <= m_Length; i++)
                {
                    T val = m_Array[i];
                    if (val != null && string.Compare(val.Name, name, true) == 0)
                        Add(value);
                }
            }
        }
        /// <summary>
        /// The array only grows: a size at or below m_Length returns false. Slots 1 through Last
        /// are copied into an array of newSize + 1 entries.
        /// </summary>
        public bool resize(Int32 newSize)
        {
            if (newSize <= m_Length)
                return false;
            Int32 i;
            T[] newArray = new T[newSize + 1];
            for (i = Last; i > 0; i--)
                newArray[i] = m_Array[i];
            m_Array = newArray;
            m_Length = newSize;
            return true;
        }
        /// <summary>
        /// IDs above m_Length or below 0 yield null, while ID 0 reads slot 0.
        /// </summary>
        public T getByID(Int32 ID)
        {
            if (ID > m_Length)
                return default(T);
            if (ID < 0)
                return default(T);
            return m_Array[ID];
        }
        private Dictionary<string, T> found;
        private T lastNamed;
        /// <summary>
        /// Unlike the string indexer, every comparison here is case-sensitive, and a scan hit
        /// updates lastNamed.
        /// </summary>
        public T getByName(string name)
        {
            if (found is object && found.ContainsKey(name))
                return found[name];
            else if (lastNamed is object && string.Compare(lastNamed.Name, name) == 0)
                return lastNamed;
            else
            {
                Int32 max = this.m_Length;
                for (Int32 i = 1; i <= max; i++)
                {
                    T obj = m_Array[i];
                    if (obj is object)
                    {
                        if (string.Compare(obj.Name, name) == 0)
                        {
                            lastNamed = obj;
                            return obj;
                        }
                    }
                }
            }
            return default(T);
        }
        /// <summary>
        /// The start is clamped to at least 1. For example, with m_Length 10 and every slot filled,
        /// FindFreeId(3) returns 11. An empty array returns the clamped start.
        /// </summary>
        internal Int32 FindFreeId(int ID)
        {
            int max = this.m_Length;
            Int32 start = Math.Max(1, ID);
            if (max >= 1)
            {
                for (Int32 j = start; j <= max; j++)
                {
                    if (object.ReferenceEquals(m_Array[j], null))
                        return j;
                }
                return Math.Max(max + 1, start);
            }
            return Math.Max(1, start);
        }
        /// <summary>
        /// newObj is stored at its own ID, not at the ID passed in. The result of Add is ignored,
        /// so a null newObj or one with an ID of 0 or less is returned without being stored.
        /// </summary>
        public T establishByID(Int32 ID, T newObj)
        {
            T retObj = getByID(ID);
            if (retObj is object)
                return retObj;
            retObj = newObj;
            Add(retObj);
            return retObj;
        }
        /// <summary>
        /// This uses the typed enumerator, so only non-null objects are added, and each overwrites
        /// any object already at the same ID.
        /// </summary>
        internal void AddAll(StructureArray<T> arr)
        {
            foreach (var x in arr)
                if (x is object)
                    Add(x);
        }
        /// <summary>
        /// Example: with m_Length 4, an object with ID 7 gives (int)(7 * 1.15) = 8, so resize(8)
        /// makes a 9-slot array. The cast truncates, so ID 3 grows the array only to 3.
        /// </summary>
        public bool Add(T obj)
        {
            if (obj == null)
                return false;
            int ID = obj.ID;
            if (ID <= 0)
                return false;
            int index = obj.ID;
            if (index > this.m_Length)
            {
                int maxID = (int)(obj.ID * 1.15);
                resize(maxID);
            }
            this.m_Array[obj.ID] = obj;
            return true;
        }
        /// <summary>
        /// An ID outside 0..m_Length returns null. The slot is cleared whether or not remove is
        /// set; the flag only decides whether the lastNamed cache is dropped. The BuildNameIndex
        /// dictionary is left as it is.
        /// </summary>
        internal T RemoveByID(int ID, bool remove)
        {
            Int32 max = this.m_Length;
            if (ID < 0 || ID > max)
                return default(T);
            if (remove)
            {
                if (this.m_Array[ID] is object)
                {
                    if (ReferenceEquals(this.m_Array[ID], lastNamed))
                        lastNamed = null;
                }
            }
            T val = m_Array[ID];
            m_Array[ID] = default(T);
            return val;
        }
        /// <summary>
        /// This counts occupied slots by scanning them all, so it is not the capacity m_Length.
        /// </summary>
        public Int32 Count
        {
            get
            {
                Int32 num = 0;
                for (int i = 1; i <= this.m_Length; i++)
                {
                    if (m_Array[i] is object)
                        num += 1;
                }
                return num;
            }
        }
        /// <summary>
        /// Returns the highest occupied ID, or 0 when every slot is empty.
        /// </summary>
        public Int32 Last
        {
            get
            {
                for (Int32 i = this.m_Length; i > 0; i--)
                {
                    if (m_Array[i] is object)
                        return i;
                }
                return 0;
            }
        }
        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            for (int i = 1; i <= this.m_Length; i++)
            {
                T val = m_Array[i];
                if (!(val is null))
                    yield return val;
            }
        }

        /// <summary>
        /// The non-generic enumerator walks the raw array, so it includes slot 0 and null slots,
        /// unlike the typed one.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.m_Array.GetEnumerator();
        }
        /// <summary>
        /// Empty names are skipped and the lowest ID wins for duplicate names. Keys use the default
        /// case-sensitive comparer.
        /// </summary>
        internal void BuildNameIndex()
        {
            found = new Dictionary<string, T>();
            for (int i = 1; i <= this.m_Length; i++)
            {
                T val = m_Array[i];
                if (!(val is null))
                {
                    if (string.IsNullOrEmpty(val.Name))
                        continue;

                    if (!found.ContainsKey(val.Name))
                        found.Add(val.Name, val);
                }
            }
        }
        /// <summary>
        /// The loop bound is the array length, which equals m_Length + 1, so it covers the same IDs
        /// as the typed enumerator.
        /// </summary>
        public List<T> GetAll()
        {
            List<T> ret = new List<T>();
            int max = this.m_Array.Length;
            for (Int32 i = 1; i < max; i++)
            {
                if (this.m_Array[i] is object)
                    ret.Add(this.m_Array[i]);
            }
            return ret;
        }

        public List<Int32> GetAllIDs()
        {
            List<Int32> ret = new List<Int32>();
            int max = this.m_Array.Length;
            for (Int32 i = 1; i < max; i++)
            {
                if (this.m_Array[i] is object)
                    ret.Add(this.m_Array[i].ID);
            }
            return ret;
        }
    } //End of Class
    public class StructureArrayAdvanced<T> : StructureArray<T> where T : class, IStructObj, IDisposable, new()
    {
        internal StructureArrayAdvanced(StructureModel model, int size) : base(model, size)
        {
        }
        internal StructureArrayAdvanced(int size) : base(size)
        {
        }
        /// <summary>
        /// When nothing is stored at ID, a new T gets that ID and is added. For an ID of 0 or less,
        /// Add refuses it and the new object is returned unstored.
        /// </summary>
        public T establishByID(Int32 ID)
        {
            T retObj = getByID(ID);
            if (retObj is object)
                return retObj;
            retObj = new T();
            retObj.ID = ID;
            Add(retObj);
            return retObj;
        }
        /// <summary>
        /// The new object takes the first empty slot from ID 1 and is not entered into the name
        /// dictionary.
        /// </summary>
        public T establishByName(string name)
        {
            T retObj = getByName(name);
            if (retObj is object)
                return retObj;
            retObj = new T();
            retObj.ID = FindFreeId(1);
            retObj.Name = name;
            Add(retObj);
            return retObj;
        }
    }
    /// <summary>
    /// Marks the ID-indexed containers of structure objects.
    /// </summary>
    public interface IStructureArray
    {
    }
}
