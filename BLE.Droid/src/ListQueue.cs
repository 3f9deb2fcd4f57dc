using System.Collections.Generic;

namespace BLE.Droid
{
	/// <summary>
	/// A first-in first-out queue that is also a list, so pending items can be looked at and
	/// removed anywhere. Dequeue on an empty queue gives default; Peek on an empty queue throws
	/// ArgumentOutOfRangeException.
	/// </summary>
	internal class ListQueue<T> : List<T>
	{
		public void Enqueue(T item)
		{
			Add(item);
		}

		public T Dequeue()
		{
			if (Count == 0)
			{
				return default(T);
			}

			T item = this[0];
			RemoveAt(0);
			return item;
		}

		public T Peek()
		{
			return this[0];
		}
	}
}
