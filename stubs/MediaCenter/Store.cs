// Stand-in for the Media Center host's object store (namespace Microsoft.MediaCenter.Store): a
// plain in-memory store. Objects get an id when added; Update adds an object not yet stored to the
// default store. Collections enumerate the store's objects of their type.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.MediaCenter.Store
{
    public class ObjectStore
    {
        private readonly Dictionary<long, StoredObject> objects_ = new Dictionary<long, StoredObject>();
        private long last_id_;

        /// <summary>
        /// Throws KeyNotFoundException for an id that names nothing.
        /// </summary>
        public StoredObject this[long id] { get { return objects_[id]; } }

        public UIds UIds { get { return new UIds(this); } }

        internal IEnumerable<StoredObject> Objects { get { return objects_.Values; } }

        public void Add(StoredObject item)
        {
            if (item.ObjectStore == null)
            {
                item.Id = ++last_id_;
                item.ObjectStore = this;
                objects_.Add(item.Id, item);
            }
        }
    }

    public class StoredObject
    {
        public long Id { get; internal set; }
        public ObjectStore ObjectStore { get; internal set; }

        public void Update()
        {
            Microsoft.MediaCenter.Pvr.Util.DefaultObjectStore.Add(this);
        }

        /// <summary>
        /// Makes the change, then stores.
        /// </summary>
        public void Update(Action change)
        {
            change();
            Update();
        }
    }

    /// <summary>
    /// A view on the store: all its objects of type T, or those that an owner gives.
    /// </summary>
    public class StoredObjects<T> : IEnumerable<T>, IDisposable where T : StoredObject
    {
        private readonly Func<IEnumerable<T>> items_;

        public StoredObjects(ObjectStore store)
            : this(store, () => store.Objects.OfType<T>())
        {
        }

        internal StoredObjects(ObjectStore store, Func<IEnumerable<T>> items)
        {
            ObjectStore = store;
            items_ = items;
        }

        public ObjectStore ObjectStore { get; }

        public T First { get { return this.FirstOrDefault(); } }

        public bool Empty { get { return First == null; } }

        public void Add(T item)
        {
            ObjectStore.Add(item);
        }

        /// <summary>
        /// The first object that matches, or a new one, added to the store.
        /// </summary>
        protected T FindOrAdd(Func<T, bool> match, Func<T> create)
        {
            T item = this.FirstOrDefault(match);
            if (item == null)
            {
                item = create();
                Add(item);
            }
            return item;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return items_().ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A named key that points at a stored object.
    /// </summary>
    public class UId : StoredObject
    {
        public string Key { get; internal set; }
        public StoredObject Target { get; set; }
    }

    public class UIds : StoredObjects<UId>
    {
        public UIds(ObjectStore store)
            : base(store)
        {
        }

        internal UIds(ObjectStore store, Func<IEnumerable<UId>> items)
            : base(store, items)
        {
        }

        public UId FindOrCreate(string key)
        {
            return FindOrAdd(u => u.Key == key, () => new UId { Key = key });
        }
    }
}
