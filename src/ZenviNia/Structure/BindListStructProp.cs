/*
 * Holds structure objects in a BindingList addressed by 1-based ID, where the item with ID n sits
 * at list position n - 1. Gaps below a new ID are filled with placeholder instances flagged Dummy.
 * Add places or replaces by ID and then raises OnAdd. The indexer converts IDs to positions and
 * returns null outside 1..Count. Name lookups try the dictionary from BuildNameIndex, then the
 * last name matched, then a case-insensitive scan. establishByName creates a missing item at the
 * first free ID.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;


namespace ZenviNia.Structure
{
    public class BindListStructProp<T> : BindingList<T> where T : class, IStructObj, new()
    {
        private EventHandler onAddHandler;
        /// <summary>
        /// Each accessor reads the current delegate, builds the combined or reduced one, and swaps
        /// it in with CompareExchange only if the field is unchanged. If another thread changed the
        /// field in between, the loop retries with the value it saw.
        /// </summary>
        public event EventHandler OnAdd
        {
            add
            {
                var prevHandler = onAddHandler;
                EventHandler original, newHandler;
                do
                {
                    original = prevHandler;
                    newHandler = (EventHandler)System.Delegate.Combine(original, value);
                }
                while ((prevHandler = System.Threading.Interlocked.CompareExchange(
                    ref onAddHandler, newHandler, original)) !=
                    original);
            }
            remove
            {
                var prevHandler = onAddHandler;
                EventHandler original, newHandler;
                do
                {
                    original = prevHandler;
                    newHandler = (EventHandler)System.Delegate.Remove(original, value);
                }
                while ((prevHandler = System.Threading.Interlocked.CompareExchange(
                    ref onAddHandler, newHandler, original)) !=
                    original);
            }
        }
        /// <summary>
        /// Example: with Count 2, an item with ID 5 gives start 4, so placeholders with IDs 3 and 4
        /// are appended before the item lands at position 4. An item with ID 2 gives start 1 and
        /// replaces position 1 through SetItem. A null item is ignored and raises no event.
        /// </summary>
        public new void Add(T item)
        {
            if (item is null)
                return;
            // Because the position is ID - 1, only IDs of 1 or more map to a real slot.
            int start = item.ID - 1;
            int max = this.Count;
            if (start >= max)
            {
                for (int i = max; i < start; i++)
                {
                    T dummy = Activator.CreateInstance<T>();
                    dummy.ID = i + 1;
                    dummy.Dummy = true;
                    base.Add(dummy);
                }
                base.Add(item);
            }
            else
                base.SetItem(start, item);
            // The event fires after both an append and a replacement, with null event arguments.
            if (onAddHandler is object)
                onAddHandler(this, null);
        }
        /// <summary>
        /// Positions are dense, so Count is also the highest ID held, placeholders included.
        /// </summary>
        public int Last
        { get { return this.Count; } }
        public T getByID(int ID)
        {
            return this[ID];
        }
        /// <summary>
        /// Scans IDs from ID up to Count for a missing or Dummy slot. For example, with Count 3 and
        /// ID 2 a placeholder, FindFreeId(1) returns 2. If no slot is free it returns the larger of
        /// Count + 1 and ID.
        /// </summary>
        internal int FindFreeId(int ID)
        {
            int max = this.Count;
            if (max >= 1)
            {
                for (int i = ID; i <= max; i++)
                {
                    T tst = this[i];
                    if (tst is null || tst.Dummy)
                        return i;
                }
                return Math.Max(max + 1, ID);
            }
            return Math.Max(1, ID);
        }
        /// <summary>
        /// The getter maps ID n to Items[n - 1]. The setter ignores the index and calls Add, so the
        /// value lands at its own ID.
        /// </summary>
        public new T this[int index]
        {
            get
            {
                if (index < 1)
                    return null;
                else if (index > this.Count)
                    return null;
                else
                    return this.Items[index - 1];
            }
            set { Add(value); }
        }
        /// <summary>
        /// The new item can take a placeholder's ID, in which case Add replaces the placeholder
        /// through SetItem. It is cached as lastNamed before Add so an immediate lookup of the same
        /// name finds it, but it is not added to the dictionary built by BuildNameIndex.
        /// </summary>
        public T establishByName(string name)
        {
            T retObj = getByName(name);
            if (retObj is object)
                return retObj;
            retObj = Activator.CreateInstance<T>();
            retObj.ID = FindFreeId(1);
            retObj.Name = name;
            lastNamed = retObj;
            lastID = retObj.ID;
            Add(retObj);
            return retObj;
        }
        private Dictionary<string, T> found;
        private T lastNamed;
        private int lastID;
        /// <summary>
        /// This is a snapshot. Empty names are skipped, the lowest ID wins for duplicate names, and
        /// the dictionary's default comparer is case-sensitive, unlike the fallbacks in getByName.
        /// </summary>
        internal void BuildNameIndex()
        {
            found = new Dictionary<string, T>();
            int max = this.Count;
            for (int i = 1; i <= max; i++)
            {
                T tst = this[i];
                if (tst is null)
                    continue;
                if (string.IsNullOrEmpty(tst.Name))
                    continue;
                if (found.ContainsKey(tst.Name))
                    continue;
                found.Add(tst.Name, tst);
            }
        }
        /// <summary>
        /// Lookup order is the exact-case index, then the cached last match ignoring case, then a
        /// full case-insensitive scan that refreshes the cache.
        /// </summary>
        public T getByName(string name)
        {
            if (found is object && found.ContainsKey(name))
                return found[name];
            else if (lastNamed is object && string.Compare(name, lastNamed.Name, true) == 0)
                return lastNamed;
            else
            {
                int max = this.Count;
                for (int i = 1; i <= max; i++)
                {
                    T tst = this[i];
                    if (tst is object && string.Compare(tst.Name, name, true) == 0)
                    {
                        lastID = i;
                        lastNamed = tst;
                        return tst;
                    }
                }
            }
            return null;
        }
    }
}
