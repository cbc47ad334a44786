/*
 * Wraps an IList<T> so that it can back UI bindings: it raises CollectionChanged and guards access
 * with a ReaderWriterLock. Reads take the reader lock, and the Do* helpers take the writer lock.
 * Add, Insert, Remove, RemoveAt and Clear run their Do* helper directly on the main UI thread.
 * From other threads they hand it to UiThreadUtil, either waiting or not depending on
 * InvokeSynrchronously. Items added through Add are hooked so that their PropertyChanged becomes
 * ItemChanged. Sort reorders in place through Move with _suppressNotification set, then raises one
 * Reset.
 */
namespace SelsaLia.Core.UI
{
	using ApplicationControl.Core;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Collections.Specialized;
	using System.ComponentModel;
	using System.Linq;
	using System.Threading;

	public class SafeObservableCollection<T> : IList<T>, INotifyCollectionChanged, IDisposable
	{
		/// <summary>
		/// The list-taking constructor stores the caller's list reference itself, so changes made
		/// through that reference skip the lock and raise no events.
		/// </summary>
		public readonly IList<T> _collection = new List<T>();
		private bool _suppressNotification;
		/// <summary>
		/// When true, off-thread mutations go through UiThreadUtil.Invoke; when false, they go
		/// through BeginInvoke. Remove differs: when false, it still blocks until its removal has
		/// run.
		/// </summary>
		public bool InvokeSynrchronously = false;
		/// <summary>
		/// Every acquire in this class passes -1, which waits indefinitely for the lock.
		/// </summary>
		private readonly ReaderWriterLock _sync = new ReaderWriterLock();

		public SafeObservableCollection()
		{
		}

		public SafeObservableCollection(IList<T> initialList)
		{
			if (initialList == null)
				throw new ArgumentNullException("initialList");
			_collection = initialList;
		}

		public event NotifyCollectionChangedEventHandler CollectionChanged;

		public event EventHandler ItemChanged;

		/// <summary>
		/// Detaches the handler from each item still in the list; it does not clear the list or the
		/// event subscribers.
		/// </summary>
		public void Dispose()
		{
			foreach (T item in _collection)
			{
				if (item is INotifyPropertyChanged)
				{
					(item as INotifyPropertyChanged).PropertyChanged -= Item_PropertyChanged;
				}
			}
		}

		public void Refresh()
		{
			CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}

		public void Add(T item)
		{
			if (UiThreadUtil.IsMainUiThread())
			{
				DoAdd(item);
			}
			else
			{
				InvokeMe(delegate { DoAdd(item); });
			}
		}

		/// <summary>
		/// Appends on the calling thread straight into the wrapped list and raises a single Reset
		/// rather than one Add per item; these items are not hooked for ItemChanged.
		/// </summary>
		public void AddRange(IEnumerable<T> collection)
		{
			if (collection == null)
				throw new ArgumentNullException("collection");
			foreach (var item in collection)
				_collection.Add(item);
			CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}

		/// <summary>
		/// Removes the item, then re-inserts it at newIndex, counted in the shortened list. For
		/// [a,b,c], Move(2,0) gives [a,b] and then [c,a,b].
		/// </summary>
		public void Move(int oldIndex, int newIndex)
		{
			// used primarily for sorting
			T item = this[oldIndex];
			Remove(item);
			Insert(newIndex, item);
		}

		private void DoAdd(T item)
		{
			_sync.AcquireWriterLock(-1);
			try
			{
				_collection.Add(item);
				// The Add notification carries the item but no index, and it is raised even while
				// _suppressNotification is set.
				CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item));
				if (item is INotifyPropertyChanged)
				{
					(item as INotifyPropertyChanged).PropertyChanged += Item_PropertyChanged;
				}
			}
			finally
			{
				_sync.ReleaseWriterLock();
			}
		}

		/// <summary>
		/// Listeners learn only that some item changed; the sender and property name are not passed
		/// on.
		/// </summary>
		private void Item_PropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
		{
			ItemChanged?.Invoke(this, EventArgs.Empty);
		}

		public void Clear()
		{
			if (UiThreadUtil.IsMainUiThread())
			{
				DoClear();
			}
			else
			{
				InvokeMe(delegate { DoClear(); });
			}
		}

		private void DoClear()
		{
			_sync.AcquireWriterLock(-1);
			try
			{
				_collection.Clear();
				CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
			}
			finally
			{
				_sync.ReleaseWriterLock();
			}
		}

		public bool Contains(T item)
		{
			_sync.AcquireReaderLock(-1);
			var result = _collection.Contains(item);
			_sync.ReleaseReaderLock();
			return result;
		}

		public void CopyTo(T[] array, int arrayIndex)
		{
			_sync.AcquireWriterLock(-1);
			_collection.CopyTo(array, arrayIndex);
			_sync.ReleaseWriterLock();
		}

		public int Count
		{
			get
			{
				_sync.AcquireReaderLock(-1);
				var result = _collection.Count;
				_sync.ReleaseReaderLock();
				return result;
			}
		}

		public bool IsReadOnly => _collection.IsReadOnly;

		/// <summary>
		/// Off the UI thread, DoRemove's result is not passed back, so those paths return true even
		/// when the item was absent.
		/// </summary>
		public bool Remove(T item)
		{
			if (UiThreadUtil.IsMainUiThread())
			{
				return DoRemove(item);
			}

			if (InvokeSynrchronously)
			{
				UiThreadUtil.Invoke(delegate { DoRemove(item); });
				return true;
			}

			// Posts the removal and blocks on the event until it has run, so the item is gone by
			// the time Remove returns.
			using (var ar = new ManualResetEvent(false))
			{
				UiThreadUtil.BeginInvoke(delegate
				{
					DoRemove(item);
					ar.Set();
				});

				ar.WaitOne();
				return true;
			}
		}

		private delegate bool RemoveDelegate(T item);

		private bool DoRemove(T item)
		{
			_sync.AcquireWriterLock(-1);
			try
			{
				// A missing item returns false without raising any event.
				if (_collection.IndexOf(item) == -1)
				{
					return false;
				}

				var result = _collection.Remove(item);

				// Removal is reported as Reset, so listeners rebuild from the list; during Sort
				// this is held back.
				if (result && !_suppressNotification)
					CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));

				return result;
			}
			finally
			{
				_sync.ReleaseWriterLock();
			}
		}

		/// <summary>
		/// Hands out the wrapped list's own enumerator, so iteration walks the live list rather
		/// than a snapshot.
		/// </summary>
		public IEnumerator<T> GetEnumerator()
		{
			return _collection.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return _collection.GetEnumerator();
		}

		public int IndexOf(T item)
		{
			_sync.AcquireReaderLock(-1);
			var result = _collection.IndexOf(item);
			_sync.ReleaseReaderLock();
			return result;
		}

		public void Insert(int index, T item)
		{
			if (UiThreadUtil.IsMainUiThread())
			{
				DoInsert(index, item);
			}
			else
			{
				InvokeMe(delegate { DoInsert(index, item); });
			}
		}

		private void DoInsert(int index, T item)
		{
			_sync.AcquireWriterLock(-1);
			try
			{
				_collection.Insert(index, item);

				if (!_suppressNotification)
					CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
			}
			finally
			{
				_sync.ReleaseWriterLock();
			}
		}

		public void RemoveAt(int index)
		{
			if (UiThreadUtil.IsMainUiThread())
			{
				DoRemoveAt(index);
			}
			else
			{
				InvokeMe(delegate { DoRemoveAt(index); });
			}
		}

		private void DoRemoveAt(int index)
		{
			_sync.AcquireWriterLock(-1);
			try
			{
				// An index at or past Count is ignored with no event; for example, with Count 3,
				// RemoveAt(3) does nothing.
				if (_collection.Count == 0 || _collection.Count <= index)
				{
					return;
				}

				_collection.RemoveAt(index);
				CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
			}
			finally
			{
				_sync.ReleaseWriterLock();
			}
		}

		public T this[int index]
		{
			get
			{
				_sync.AcquireReaderLock(-1);
				var result = _collection[index];
				_sync.ReleaseReaderLock();
				return result;
			}
			// Writes on the calling thread, ignores an index at or past Count, and raises no
			// CollectionChanged.
			set
			{
				_sync.AcquireWriterLock(-1);
				if (_collection.Count == 0 || _collection.Count <= index)
				{
					_sync.ReleaseWriterLock();
					return;
				}

				_collection[index] = value;
				_sync.ReleaseWriterLock();
			}
		}

		/// <summary>
		/// Builds the sorted order as a snapshot, then walks it from the front, moving each entry
		/// from its current slot to its target slot, so earlier slots are already settled. For
		/// [c,a,b], Move(1,0) gives [a,c,b], Move(2,1) gives [a,b,c], and Move(2,2) changes
		/// nothing.
		/// </summary>
		public void Sort<TKey>(Func<T, TKey> keySelector, bool orderDescending = false)
		{
			// Do NOT use _Sync within this method body - it's used below
			var ordered = orderDescending ? this.OrderByDescending(keySelector).ToList() : this.OrderBy(keySelector).ToList();
			_suppressNotification = true;

			foreach (var entry in ordered)
			{
				int oldIndex = IndexOf(entry);
				int newIndex = ordered.IndexOf(entry);
				// Off the UI thread, each Move is run with Invoke and completes before the next
				// IndexOf reads the list.
				if (UiThreadUtil.IsMainUiThread())
					Move(oldIndex, newIndex);
				else
					UiThreadUtil.Invoke(delegate { Move(oldIndex, newIndex); });
			}
			_suppressNotification = false;

			// Sort, above, removes and inserts entries to achieve the distinct order;
			// because _suppressNotification will be set, the CollectionChanged event
			// won't be raised by such operations.  We'll want listeners to be shown
			// the change so let's raise a single event for the change as a whole.
			CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}

		/// <summary>
		/// The secondary key must have the same TKey type as the primary key; descending applies to
		/// both keys.
		/// </summary>
		public void Sort<TKey>(Func<T, TKey> keySelector, Func<T, TKey> secondaryKeySelector, bool orderDescending = false)
		{
			// Do NOT use _Sync within this method body - it's used below
			var ordered = orderDescending ? this.OrderByDescending(keySelector).ThenByDescending(secondaryKeySelector).ToList() : this.OrderBy(keySelector).ThenBy(secondaryKeySelector).ToList();
			_suppressNotification = true;

			foreach (var entry in ordered)
			{
				int oldIndex = IndexOf(entry);
				int newIndex = ordered.IndexOf(entry);
				if (UiThreadUtil.IsMainUiThread())
					Move(oldIndex, newIndex);
				else
					UiThreadUtil.Invoke(delegate { Move(oldIndex, newIndex); });
			}
			_suppressNotification = false;

			// Sort, above, removes and inserts entries to achieve the distinct order;
			// because _suppressNotification will be set, the CollectionChanged event
			// won't be raised by such operations.  We'll want listeners to be shown
			// the change so let's raise a single event for the change as a whole.
			CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}

		/// <summary>
		/// Picks between waiting for the UI thread (Invoke) and only posting to it (BeginInvoke),
		/// based on InvokeSynrchronously.
		/// </summary>
		private void InvokeMe(Action func)
		{
			if (InvokeSynrchronously)
			{
				UiThreadUtil.Invoke(func);
			}
			else
			{
				UiThreadUtil.BeginInvoke(func);
			}
		}
	}
}
