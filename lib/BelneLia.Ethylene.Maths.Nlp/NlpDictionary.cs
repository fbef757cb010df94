using System;
using System.Collections.Generic;

namespace BelneLia.Ethylene.Maths.Nlp
{
	/// <summary>
	/// Items of an equation set in the order they were added, found by name (case-insensitive; the
	/// first of equal names wins). Renaming an item re-keys it.
	/// </summary>
	public class NlpDictionary<T> where T : NlpBase
	{
		private readonly List<T> _items = new List<T>();
		private readonly Dictionary<string, T> _index = new Dictionary<string, T>(StringComparer.OrdinalIgnoreCase);
		private bool _stale;

		/// <summary>The items, in the order they were added.</summary>
		public IList<T> Values
		{
			get { return this._items.AsReadOnly(); }
		}

		public int Count
		{
			get { return this._items.Count; }
		}

		/// <summary>The item of that name; throws KeyNotFoundException if there is none.</summary>
		public T this[string name]
		{
			get
			{
				T result;

				if (!this.TryGetValue(name, out result))
				{
					throw new KeyNotFoundException(name);
				}

				return result;
			}
		}

		public T Get(string name)
		{
			return this[name];
		}

		public bool ContainsKey(string name)
		{
			T item;

			return this.TryGetValue(name, out item);
		}

		public bool TryGetValue(string name, out T item)
		{
			if (this._stale)
			{
				this._index.Clear();

				foreach (T i in this._items)
				{
					if (!this._index.ContainsKey(i.Name))
					{
						this._index.Add(i.Name, i);
					}
				}

				this._stale = false;
			}

			return this._index.TryGetValue(name, out item);
		}

		public bool ContainsValue(T item)
		{
			return this._items.Contains(item);
		}

		public void Add(T item)
		{
			if (item == null)
			{
				throw new ArgumentNullException("item");
			}

			this._items.Add(item);
			item.Renamed += this.OnRenamed;

			if (!this._stale && !this._index.ContainsKey(item.Name))
			{
				this._index.Add(item.Name, item);
			}
		}

		public void Remove(T item)
		{
			if (this._items.Remove(item))
			{
				item.Renamed -= this.OnRenamed;
				this._stale = true;
			}
		}

		/// <summary>Removes the item of that name, if there is one.</summary>
		public void Remove(string name)
		{
			T item;

			if (this.TryGetValue(name, out item))
			{
				this.Remove(item);
			}
		}

		internal void Clear()
		{
			foreach (T item in this._items)
			{
				item.Renamed -= this.OnRenamed;
			}

			this._items.Clear();
			this._index.Clear();
			this._stale = false;
		}

		private void OnRenamed()
		{
			this._stale = true;
		}
	}

	/// <summary>
	/// A named collection of variables that the equation set hands in to (Input) or out of (Output)
	/// the model.
	/// </summary>
	public class NlpDictionary : NlpDictionary<NlpVariable>
	{
		public enum TransferDirection
		{
			Input,
			Output
		}

		internal NlpDictionary(string name, TransferDirection direction)
		{
			this.Name = name;
			this.Direction = direction;
		}

		public string Name { get; private set; }

		public TransferDirection Direction { get; private set; }

		/// <summary>The owner's data (the equipment node that built the collection).</summary>
		public object Tag { get; set; }
	}
}
